/*
 * Represents an output socket whose shape, element type, data rate and condition are given as
 * expressions on the parameter model. Each non-blank expression gets a display sub-value at
 * construction. Test parsing evaluates the condition first; if it holds, the remaining expressions
 * are evaluated, and when a shape results, a stack buffer of that shape and type is published
 * under the argument's name. Otherwise null is published.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Shape = Drarelix.Natrix.Object.Shape;
using Object = Drarelix.Natrix.Object;
public class OutputSocketViewModel : UnitArgumentViewModelBase
{
    private string _pipe;
    public string Pipe
    {
        get => _pipe;
        set => SetProperty(ref _pipe, value);
    }
    public string ShapeExpression { get; }
    public string TypeExpression { get; }
    public string RateExpression { get; }
    public string ConditionalExpression { get; }

    public override bool Advanced => true;

    /// <summary>
    /// The note is added only when a condition expression exists, whatever it evaluates to.
    /// </summary>
    public override string Description
    {
        get
        {
            var text = base.Description;
            if (!string.IsNullOrWhiteSpace(ConditionalExpression))
            {
                text += " This output is conditional.";
            }
            return text;
        }
    }

    public OutputSocketViewModel(OutputSocketParameter model, IValidationTarget validator, string pipe)
        : base(model, validator)
    {
        Pipe = pipe;
        ShapeExpression = model.ShapeExpression;
        TypeExpression = model.TypeExpression;
        RateExpression = model.RateExpression;
        ConditionalExpression = model.ConditionalExpression;

        if (!string.IsNullOrWhiteSpace(ShapeExpression))
        {
            DefineSubValue("Shape", ShapeExpression);
        }
        if (!string.IsNullOrWhiteSpace(TypeExpression))
        {
            DefineSubValue("Element type", TypeExpression);
        }
        if (!string.IsNullOrWhiteSpace(RateExpression))
        {
            DefineSubValue("Data rate", RateExpression);
        }
        if (!string.IsNullOrWhiteSpace(ConditionalExpression))
        {
            DefineSubValue("Conditional", ConditionalExpression);
        }
        Icon = Images.FromResource("IconsExtra/Output_64x.png");
    }

    public override void TestParse(IExpressionParser parser)
    {
        // Defaults apply when an expression is blank: element type Float32, rate 1, and a
        // conditional output counts as present.
        Shape shape = null;
        Object.ValueType dataType = Object.ValueType.Float32;
        int rate = 1;
        bool conditional = true;
        IArrayBuffer buffer = null;

        if (!string.IsNullOrWhiteSpace(ConditionalExpression))
        {
            // The result must be a boxed bool; anything else throws on the cast.
            conditional = (bool)parser.Evaluate(ConditionalExpression, false);
            SetSubValue("Conditional", conditional);
        }
        // A false condition skips the shape, type and rate expressions, so the parser receives
        // null and the sub-values show the defaults.
        if (conditional)
        {
            if (!string.IsNullOrWhiteSpace(ShapeExpression))
            {
                shape = (Shape)parser.Evaluate(ShapeExpression, false);
            }
            if (!string.IsNullOrWhiteSpace(TypeExpression))
            {
                dataType = (Object.ValueType)parser.Evaluate(TypeExpression, false);
            }
            if (!string.IsNullOrWhiteSpace(RateExpression))
            {
                // An expression giving 4 sets rate to 4; a non-int result throws on the cast.
                rate = (int)parser.Evaluate(RateExpression, false);
            }
            // Without a shape no buffer is built, even after type and rate were evaluated, and the
            // parser gets null for this name.
            if (shape != null)
            {
                buffer = new ArrayBuffer(null, shape, dataType, MemorySegment.Stack);
            }
        }

        // All four are written even for blank expressions, but SetSubValue only updates headers
        // defined in the constructor; with no RateExpression, for example, the rate of 1 is shown
        // nowhere.
        SetSubValue("Shape", shape);
        SetSubValue("Element type", dataType);
        SetSubValue("Data rate", rate);
        SetSubValue("Conditional", conditional);

        parser.SetValue(Name, buffer);
    }
}
