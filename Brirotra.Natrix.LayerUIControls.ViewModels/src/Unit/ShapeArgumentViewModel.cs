/*
 * Edits a shape-valued option whose changes re-run validation, shows the model's default shape as
 * a sub-value when one exists, and passes the current shape to the parser as it is.
 */
using System.ComponentModel;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;
using Prism.Mvvm;
using System.Windows;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Shape = Drarelix.Natrix.Object.Shape;
public class ShapeArgumentViewModel : UnitArgumentViewModelBase
{
    private Shape _value;
    public Shape Value
    {
        get => _value;
        set => SetProperty(ref _value, value, Validate);
    }
    public Shape DefaultValue { get; }

    public ShapeArgumentViewModel(ShapeOptionParameter model, IValidationTarget validator, Shape value)
        : base(model, validator)
    {
        DefaultValue = model.DefaultValue;
        // Value may be null, in which case TestParse passes null to the parser.
        Value = value;
        Icon = Images.FromResource("IconsExtra/CubeDimension_64x.png");

        // A null default defines no sub-value, so no "Default value" row appears.
        if (DefaultValue != null)
        {
            DefineSubValue("Default value", DefaultValue?.ToString());
        }
    }

    public override void TestParse(IExpressionParser parser) => 
        parser.SetValue(Name, Value);
}
