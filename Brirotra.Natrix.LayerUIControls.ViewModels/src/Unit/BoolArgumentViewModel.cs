/*
 * Edits one boolean unit argument. Validate runs after each real change to Value, because Prism's
 * SetProperty calls its callback only when the value differs. The model's default is shown as a
 * sub-value, and during a test parse the current value is given to the parser under the argument's
 * name.
 */
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit
{
    public class BoolArgumentViewModel : UnitArgumentViewModelBase
    {
        private bool _value;

        public bool Value
        {
            get => _value;
            set => SetProperty(ref _value, value, Validate);
        }

        public bool DefaultValue { get; }

        public BoolArgumentViewModel(BoolOptionParameter model, IValidationTarget validator, bool value)
            : base(model, validator)
        {
            DefaultValue = model.DefaultValue;
            Value = value;
            Icon = Images.FromResource("IconsExtra/Boolean_64x.png", "MiveLia.Wpf");
            DefineSubValue("Default value", DefaultValue.ToString());
        }

        public override void TestParse(IExpressionParser parser)
        {
            parser.SetValue(Name, Value);
        }
    }
}
