/*
 * Exposes one public property of a build step, found by reflection, as an editable row with
 * validation. Create picks the properties that carry a DisplayNameAttribute. The constructor takes
 * a snapshot of each property's current value. The Value setter converts the user's input to the
 * property type and reports conversion failures through INotifyDataErrorInfo. Edits stay in the
 * view model until UpdateModel writes them back to the step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Brirotra.Natrix.Project;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels;

public class BuildStepPropertyViewModel : BindableBase, INotifyDataErrorInfo
{
    private IBuildStep _model;
    private PropertyInfo _property;
    /// <summary>
    /// Snapshot taken at construction. UpdateModel compares against it to decide whether to write.
    /// </summary>
    private object? _orgValue;
    private object? _value;
    private Type _valueType;
    private string? _valueError;

    public object? Value
    {
        get { return _value; }
        set
        {
            try
            {
                // Converts with the current culture. For example, with a German culture, "1,5"
                // becomes 1.5 for a double property. If conversion throws, _value keeps its
                // previous content and only the error text changes. Null converts to null for
                // reference types and throws for value types.
                object? valueConverted = Convert.ChangeType(value, _valueType, CultureInfo.CurrentCulture);
                SetProperty(ref _value, valueConverted);
                SetValueError(null);
            }
            catch (Exception e)
            {
                SetValueError(e.Message);
            }
        }
    }

    public string DisplayName { get; }
    public string Description { get; }

    public BuildStepPropertyViewModel(IBuildStep model, PropertyInfo property)
    {
        _model = model;
        _property = property;

        // Falls back to the raw property name when the attribute is absent.
        string displayName = _property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? _property.Name;
        string description = _property.GetCustomAttribute<DescriptionAttribute>()?.Description ?? "";

        _value = _property.GetValue(_model);
        _valueType = _property.PropertyType;

        _orgValue = _value;


        DisplayName = displayName;
        Description = description;
    }

    /// <summary>
    /// Returns true only when it wrote to the model, so callers can tell whether anything was
    /// applied.
    /// </summary>
    public bool UpdateModel()
    {
        // The != operator here works on object, so it compares references, not values.
        if (_value != _orgValue)
        {
            _property.SetValue(_model, _value);

            return true;
        }

        return false;
    }

    public static BuildStepPropertyViewModel[] Create(IBuildStep model)
    {
        var props = new List<BuildStepPropertyViewModel>();

        // Public instance properties of the runtime type, so properties declared on the concrete
        // step class are included.
        foreach (var prop in model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
        {
            var displayName = prop.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName;

            // Only properties with a DisplayNameAttribute, including an inherited one, become
            // rows. A step with none gives an empty array.
            if (displayName != null)
            {
                props.Add(new BuildStepPropertyViewModel(model, prop));
            }
        }

        return props.ToArray();
    }

    #region INotifyDataErrorInfo

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    private void SetValueError(string? error)
    {
        // Raises ErrorsChanged only when the message actually changes, so repeated identical
        // failures notify once.
        if (error != _valueError)
        {
            _valueError = error;
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Value)));
        }
    }

    public IEnumerable GetErrors(string? propertyName)
    {
        switch (propertyName)
        {
            case nameof(Value):
                yield return _valueError;
                break;
        }
    }

    /// <summary>
    /// Both null and an empty message count as no error.
    /// </summary>
    public bool HasErrors => !string.IsNullOrEmpty(_valueError);

    #endregion
}
