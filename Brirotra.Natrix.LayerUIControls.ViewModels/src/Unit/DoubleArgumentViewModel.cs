/*
 * Edits a floating-point option bounded by a minimum and maximum taken from the parameter model.
 * Setting Value runs the shared validator, and WPF binding reads range errors through the
 * IDataErrorInfo indexer. The constructor adds default, max and min as display sub-values, and a
 * non-null OneOf list switches the editor to a combobox. Test parsing passes the current value to
 * the parser under the argument's name.
 */
using System.ComponentModel;
using System.Globalization;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Image = System.Windows.Controls.Image;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class DoubleArgumentViewModel : UnitArgumentViewModelBase, IDataErrorInfo
{
    private double _value;
    public double Value
    {
        get => _value;
        set => SetProperty(ref _value, value, Validate);
    }
    public double DefaultValue { get; }
    public List<OneOfDoubleItem> OneOf { get; set; }
    public bool IsCombobox => OneOf != null;
    public double MinValue { get; }
    public double MaxValue { get; }

    public string Error => null;
    /// <summary>
    /// Only Value is checked and both bounds are inclusive: with MinValue 0 and MaxValue 1, a value
    /// of 1 passes while 1.5 returns the "less than or equal" message.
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

    public DoubleArgumentViewModel(DoubleOptionParameter model, IValidationTarget validator, double value)
        : base(model, validator)
    {
        DefaultValue = model.DefaultValue;
        MinValue = model.MinValue;
        MaxValue = model.MaxValue;
        // Value is assigned after the bounds so the validation it triggers sees the model's range.
        Value = value;
        Icon = Images.FromResource("IconsExtra/Float_64x.png");

        // Invariant culture keeps the shown numbers free of locale separators, e.g. 0.5 rather
        // than 0,5.
        DefineSubValue("Default value", DefaultValue.ToString(CultureInfo.InvariantCulture));
        DefineSubValue("Max value", MaxValue.ToString(CultureInfo.InvariantCulture));
        DefineSubValue("Min value", MinValue.ToString(CultureInfo.InvariantCulture));

        OneOf = model.OneOf;
    }

    public override void TestParse(IExpressionParser parser) => 
        parser.SetValue(Name, Value);
}
