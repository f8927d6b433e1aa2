/*
 * A text box whose Text is bound two-way to its own Shape value and committed when focus leaves.
 * Shapes are shown through GetShapeString with two empty strings and a comma, and read back with
 * Shape.TryParse.
 */
using Brirotra;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MiveLia.Modules.ViperProject.Controls;

public class ShapeTextBox : TextBox
{
    private static readonly IValueConverter Converter = new ShapeToStringConverter();

    private static readonly ValidationRule ValidationRule = new ShapeValidationRule { ValidatesOnTargetUpdated = true };

    /// <summary>
    /// The default is a single value held in the metadata, reported by every box whose Value has
    /// not been set.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(Shape), typeof(ShapeTextBox), new FrameworkPropertyMetadata(new Shape()));

    public Shape Value
    {
        get => (Shape)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public ShapeTextBox()
    {
        var binding = new Binding(nameof(Value))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            Converter = Converter,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            ValidatesOnNotifyDataErrors = true,
            ValidatesOnDataErrors = true,
            NotifyOnValidationError = true,
            ValidationRules = { ValidationRule }
        };
        SetBinding(TextBox.TextProperty, binding);
        SetResourceReference(StyleProperty, typeof(TextBox));
    }

    private class ShapeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : value is Shape shape ? shape.GetShapeString(string.Empty, string.Empty, ",") : Binding.DoNothing;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : value is string str ? Shape.TryParse(str, out Shape shape) ? shape : null : Binding.DoNothing;
    }

    private class ShapeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value?.ToString();
            // Blank text is accepted; anything else must pass Shape.TryParse.
            return !string.IsNullOrWhiteSpace(str) && !Shape.TryParse(str, out _) ?
                new ValidationResult(false, $"Illegal shape format {str}") : ValidationResult.ValidResult;
        }
    }
}
