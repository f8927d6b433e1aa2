/*
 * Measures how far a quantized constant drifts when its defining expression rounds or truncates,
 * and warns when that drift passes 0.1. The constant must be a unit parameter that carries a
 * hidden or lazy expression. GetExpression parses that expression, and the other methods walk the
 * resulting tree of call, constant and variable nodes. GetRoundingError compares a round or trunc
 * result with its unrounded argument, and StringFormula renders the tree as text for ToString.
 * GetScaleBuffer finds the tensor whose scale is used, and OptimizeNoRounding re-evaluates the
 * tree with rounding removed and scale calls replaced.
 */
using System;
using System.Linq;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

/// <summary>
/// Quantized rounding error constraints
/// </summary>
public class QRoundingErrorConstraint : ImplementationConstraint
{
    private Unit _unit;
    public string Constant { get; }

    public override bool IsQuantizationConstraint => true;
    public bool Optimize { get; set; }

    public QRoundingErrorConstraint(string constant, Unit unit)
    {
        _unit = unit;
        Constant = constant;
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        var expression = GetExpression(parser);

        var error = GetRoundingError(parser, expression);
        // Written as a negation, so a NaN error, which fails every comparison, is accepted; an
        // error of exactly 0.1 is also accepted.
        if (!(error > 0.1))
        {
            return ConstraintResult.Accepted;
        }
        return ConstraintResult.Warning;
    }

    public override string ToString(IExpressionParser parser)
    {
        var expression = GetExpression(parser);
        var error = GetRoundingError(parser, expression);
        return $"Rounding error {error:0.000} for constant {Constant}. Defined as {this.StringFormula(parser, expression)}";
    }

    /// <summary>
    /// Hidden parameters are checked first; any other parameter kind throws, so Validate and
    /// ToString work only for constants defined by an expression.
    /// </summary>
    public IResourceExpression GetExpression(IExpressionParser parser)
    {
        if (_unit.TryGetParameter(Constant, out var unitParam) == false)
        {
            throw new FormatException("Unknown constant " + Constant);
        }

        if (unitParam is HiddenParameter lazyHiddenParameter)
        {
            return parser.Parse(lazyHiddenParameter.Expression);
        }

        if (unitParam is LazyParameter lazyParameter)
        {
            return parser.Parse(lazyParameter.Expression);
        }

        throw new FormatException("Constant " + Constant + " must be a <Hidden> expression");
    }

    /// <summary>
    /// This checks if the constant value would be equal if we optimized truncation. We use this for example when
    /// adding together to constants to make sure that there is no error. 
    /// </summary>
    public double OptimizeNoRounding(IExpressionParser parser)
    {
        var expression = GetExpression(parser);
        // The full value of the expression becomes the replacement for every scale(tensor) call in
        // the re-evaluation below.
        var value = Convert.ToDouble(expression.Evaluate(parser, true));
        return Convert.ToDouble(EvaluateReplace(parser, value, expression));
    }

    /// <summary>
    /// Evaluates the tree recursively, but a scale call on a tensor yields the replacement and a
    /// round or trunc call yields its unrounded second child. Children that come back null are
    /// dropped before the parser runs the function by name, and any other node kind throws.
    /// </summary>
    private object EvaluateReplace(IExpressionParser parser, double replacement, IResourceExpression? expression = null)
    {
        expression ??= GetExpression(parser);

        switch (expression)
        {
            case CallExpression call:

                // shortcut - if the call is only constant we can just evaluate it 
                if (call.Children.All(x => x is ConstantExpression))
                {
                    return call.Evaluate(parser, true);
                }

                if (call is { Name: "scale" } && call.Children[0] is VariableReference { } sv && sv.Evaluate(parser, true) is IArrayBuffer)
                {
                    return replacement;
                }

                // Children[1] holds the value being rounded, so evaluating it alone skips the
                // rounding step.
                if (call is { Name : "round" or "trunc" })
                {
                    return EvaluateReplace(parser, replacement, call.Children[1]);
                }

                var children = call.Children.Select(x => EvaluateReplace(parser, replacement, x)).Where(x => x != null).ToArray();
                return parser.RunFunction(call.Name, children);
            case ConstantExpression constant:
                return constant.Value;
            case VariableReference variableReference:
                return variableReference.Evaluate(parser, true);
        }

        throw new Exception();
    }

    /// <summary>
    /// Finds the buffer named in a scale(variable) call anywhere in the tree. Returns null for
    /// non-call nodes or when there is no match, and SingleOrDefault throws if more than one child
    /// subtree yields a buffer.
    /// </summary>
    public IArrayBuffer GetScaleBuffer(IExpressionParser parser, IResourceExpression? expression = null)
    {
        expression ??= GetExpression(parser);
        if (expression is CallExpression call)
        {
            if (call.Name == "scale")
            {
                if (call.Children[0] is VariableReference sv && sv.Evaluate(parser, true) is IArrayBuffer ab)
                {
                    return ab;
                }
            }

            return call.Children.Select(x => GetScaleBuffer(parser, x)).SingleOrDefault(x => x != null);
        }

        return null;
    }

    /// <summary>
    /// Builds display text. Binary calls become infix with the call name as the operator, scale or
    /// offset of a tensor becomes name_scale or name_offset, other calls keep name(args), and
    /// variables bound to MathLib or SystemLib render as nothing.
    /// </summary>
    public string? StringFormula(IExpressionParser parser, IResourceExpression expression = null)
    {
        expression ??= GetExpression(parser);
        switch (expression)
        {
            case CallExpression call:

                // shortcut - if the call is only constant we can just evaluate it 
                if (call.Children.All(x => x is ConstantExpression))
                {
                    return call.Evaluate(parser, true).ToString();
                }

                // Create binary expression
                if (call.IsBinary())
                {
                    var left = StringFormula(parser, call.Children[0]);
                    var right = StringFormula(parser, call.Children[1]);

                    // check left node 
                    if(call.Children[0] is CallExpression leftCall && leftCall.Name != call.Name && leftCall.IsBinary())
                    {
                        // A nested binary call with a different name is bracketed: a call named *
                        // whose left child is a + call over a and b renders as (a + b) * c, while
                        // chains that share one name stay flat.
                        left = "(" + left + ")";
                    }

                    // check right node 
                    if (call.Children[1] is CallExpression rightCall && rightCall.Name != call.Name && rightCall.IsBinary())
                    {
                        right = "(" + right + ")";
                    }

                    return $"{left} {call.Name} {right}";
                }

                if (call.Name == "scale" || call.Name == "offset")
                {
                    if (call.Children[0] is VariableReference sv && sv.Evaluate(parser, true) is IArrayBuffer inputTensor)
                    {
                        return inputTensor.Name + "_" + call.Name;
                    }
                }

                // Null strings from library references are filtered out, so those references
                // vanish from the argument list.
                var children = call.Children.Select(x => StringFormula(parser, x)).Where(x => x != null).ToList();
                return call.Name + "(" + String.Join(", ", children) + ")";
            case ConstantExpression constant:
                return constant.Value.ToString();
            case VariableReference variableReference:

                if (parser.TryGetValue(variableReference.Name, out var val) == false)
                {
                    throw new FormatException();
                }

                switch (val)
                {
                    case MathLib:
                    case SystemLib:
                        return null;
                    case IArrayBuffer ab:
                        return ab.Name;
                    default:
                        return val.ToString();
                }
        }

        throw new ArgumentOutOfRangeException(nameof(expression));
    }

    /// <summary>
    /// For round or trunc, the error is the absolute gap between the unrounded argument and the
    /// result: 3.26 rounded to 3 gives 0.26, which is above the 0.1 limit. Any other expression
    /// returns its own evaluated value.
    /// </summary>
    private double GetRoundingError(IExpressionParser parser, IResourceExpression? expression = null)
    {
        expression ??= GetExpression(parser);
        switch (expression)
        {
            case CallExpression { Name: "round" or "trunc" } call:
                var value = Convert.ToDouble(call.Children[1].Evaluate(parser, true));
                var eval = Convert.ToDouble(call.Evaluate(parser, true));
                return Math.Abs(value - eval);
            default:
                return Convert.ToDouble(expression.Evaluate(parser, true));
        }
    }
}
