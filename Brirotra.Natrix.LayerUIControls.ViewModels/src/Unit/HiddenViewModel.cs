/*
 * Presents a hidden parameter whose value is a fixed expression; test parsing evaluates it and
 * publishes the result both as the Value sub-value and under the argument's name.
 */
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class HiddenViewModel : UnitArgumentViewModelBase
{
    public string Expression { get; }
    public override bool Advanced => true;

    public HiddenViewModel(HiddenParameter model, IValidationTarget validator)
        : base(model, validator)
    {
        Expression = model.Expression;
        Icon = Images.FromResource("IconsExtra/Calculator_64x.png");

        if (!string.IsNullOrWhiteSpace(Expression))
        {
            DefineSubValue("Value", Expression);
        }
    }

    public override void TestParse(IExpressionParser parser)
    {
        // A blank expression leaves both the sub-value and the parser untouched.
        if(!string.IsNullOrWhiteSpace(Expression))
        {
            var value = parser.Evaluate(Expression, false);
            SetSubValue("Value", value);
            parser.SetValue(Name, value);
        }
    }
}
