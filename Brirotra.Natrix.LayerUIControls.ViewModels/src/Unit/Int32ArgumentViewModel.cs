/*
 * Edits an integer option bounded by a minimum and maximum from the parameter model. Setting Value
 * runs the shared validator, and WPF binding reads range errors through the IDataErrorInfo
 * indexer. The constructor shows default, max and min as sub-values, and a non-null OneOf list
 * turns the editor into a combobox. Test parsing hands the current value to the parser under the
 * argument's name.
 */
using System.ComponentModel;
using System.Globalization;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;
using Prism.Mvvm;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Image = System.Windows.Controls.Image;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class Int32ArgumentViewModel : UnitArgumentViewModelBase, IDataErrorInfo
{
    private int _value;
    public int Value
    {
        get => _value;
        set => SetProperty(ref _value, value, Validate);
    }
    public int DefaultValue { get; }
    public List<OneOfInt32Item> OneOf { get; set; }
    public bool IsCombobox => OneOf != null;
    public int MinValue { get; }
    public int MaxValue { get; }

    public string Error => null;
    /// <summary>
    /// Only Value is checked, with inclusive bounds: for MinValue 1 and MaxValue 10, 10 passes and
    /// 0 returns the "greater than or equal" message.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            switch (columnName)
            {
                case nameof(Value):
                    if (Value > MaxValue)
                        return $"Value ({Value}) must be less than or equal to {MaxValue}";
                    if (Value < MinValue)
                        return $"Value ({Value}) must be greater than or equal to {MinValue}";
                    break;
            }
            return null;
        }
    }

    public Int32ArgumentViewModel(Int32OptionParameter model, IValidationTarget validator, int value)
        : base(model, validator)
    {
        DefaultValue = model.DefaultValue;
        MinValue = model.MinValue;
        MaxValue = model.MaxValue;
        // Assigned after the bounds so the validation it triggers uses the model's range.
        Value = value;
        Icon = Images.FromResource("IconsExtra/Integer_64x.png");

        DefineSubValue("Default value", DefaultValue.ToString(CultureInfo.InvariantCulture));
        DefineSubValue("Max value", MaxValue.ToString(CultureInfo.InvariantCulture));
        DefineSubValue("Min value", MinValue.ToString(CultureInfo.InvariantCulture));

        OneOf = model.OneOf;
    }

    public override void TestParse(IExpressionParser parser) => 
        parser.SetValue(Name, Value);
}
