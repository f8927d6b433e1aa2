/*
 * Edits a text option whose changes re-run validation, shows the model's default as a sub-value,
 * and passes the current text to the parser under the argument's name.
 */
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;
using System.Collections.Generic;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class StringArgumentViewModel : UnitArgumentViewModelBase
{
    private string _value;
    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value, Validate);
    }
    public string DefaultValue { get; }
    public List<OneOfStringItem> OneOf { get; set; }
    public bool IsCombobox => OneOf != null;

    public StringArgumentViewModel(StringOptionParameter model, IValidationTarget validator, string value)
        : base(model, validator)
    {
        DefaultValue = model.DefaultValue;
        Value = value;
        Icon = Images.FromResource("IconsExtra/String_64x.png");

        // The sub-value is defined even when DefaultValue is null or empty.
        DefineSubValue("Default value", DefaultValue);

        // A non-null list makes IsCombobox true, so the editor offers only the listed items.
        OneOf = model.OneOf;
    }

    public override void TestParse(IExpressionParser parser) => 
        parser.SetValue(Name, Value);
}
