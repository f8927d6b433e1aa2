/*
 * Shared base for argument view models: copies name, display text, description and sort order from
 * the parameter model, keeps a list of labelled sub-values, and forwards validation requests to a
 * shared validation target. Subclasses define sub-values in their constructors and fill their test
 * results in TestParse; ClearSubValues resets them. Validate calls made while sub-values are being
 * written return without validating.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Utils;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public abstract class UnitArgumentViewModelBase : BindableBase
{
    private bool _validationPaused;
    
    public ImageSource Icon { get; set; }
    public string Name { get; }
    public string DisplayName { get; }
    public virtual string Description { get; }
    public virtual int SortOrder { get; }
    public virtual bool Advanced => false;
    public System.Collections.ObjectModel.ObservableCollection<ArgumentTestValue> SubValues { get; }
    public IValidationTarget Validator { get; }
    
    public UnitArgumentViewModelBase(UnitParameter model, IValidationTarget validator)
    {
        Name = model.Name;
        Validator = validator;
        DisplayName = model.DisplayName;
        // A blank description becomes null, so overrides that append text may start from null.
        Description = string.IsNullOrWhiteSpace(model.Description) ? null : model.Description;
        SortOrder = model.SortOrder;

        SubValues = new System.Collections.ObjectModel.ObservableCollection<ArgumentTestValue>();
    }

    /// <summary>
    /// Headers should be unique per argument, since SetSubValue finds them with SingleOrDefault.
    /// </summary>
    protected ArgumentTestValue DefineSubValue(string header, string expression)
    {
        var v = new ArgumentTestValue(header, expression);
        SubValues.Add(v);
        return v;
    }

    protected void SetSubValue(string header, object value)
    {
        try
        {
            _validationPaused = true;
            // Header lookup ignores case under the current culture; two sub-values with the same
            // header make SingleOrDefault throw, and an unknown header is ignored.
            var item = SubValues.SingleOrDefault(x => string.Equals(x.Header, header, StringComparison.CurrentCultureIgnoreCase));
            if (item != null)
            {
                item.TestValue = value;
            }
        }
        finally
        {
            // The finally block restores validation even if setting the value throws.
            _validationPaused = false;
        }
    }

    public void ClearSubValues()
    {
        try
        {
            _validationPaused = true;
            foreach (var item in SubValues)
            {
                item.TestValue = null;
            }
        }
        finally
        {
            _validationPaused = false;
        }
    }

    /// <summary>
    /// Runs the shared validator unless sub-value writes are in progress.
    /// </summary>
    protected void Validate()
    {
        if (_validationPaused)
            return;

        Validator.Validate();
    }

    abstract public void TestParse(IExpressionParser parser);
}
