/*
 * Checks that a named constant, once evaluated by the parser, falls inside the range that the
 * ValueType reports through Min and Max, and prints that range with the constant's value for
 * display.
 */
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

/// <summary>
/// Constraints constants to a specific value type
/// </summary>
public class ConstantTypeConstraint : ImplementationConstraint
{
    public string Constant { get; }
    public ValueType Type { get; }

    public ConstantTypeConstraint(string constant, ValueType type)
    {
        Constant = constant;
        Type = type;
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        dynamic value = parser.Evaluate(Constant, true);
        dynamic max = Type.Max();
        dynamic min = Type.Min();

        // Dynamic comparison lets the value and both bounds be any numeric kind; both ends are
        // inclusive, so a value equal to Max passes.
        if (value <= max && value >= min)
        {
            return ConstraintResult.Accepted;
        }

        return ConstraintResult.Failed;
    }

    public override string ToString(IExpressionParser parser)
    {
        var value = parser.GetValue(Constant);
        if (value is LazyExpression expression)
        {
            value = parser.Evaluate(expression.Expression, true);
        }

        return $"Constant {Constant} is within {Type} range. {Type.Min()} <= {value} <= {Type.Max()}";
    }
}
