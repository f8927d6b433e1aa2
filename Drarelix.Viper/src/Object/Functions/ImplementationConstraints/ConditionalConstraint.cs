/*
 * Accepts an implementation only when the stored expression string evaluates to true in the given
 * parser.
 */
using Drarelix.Viper.Parser;

namespace Drarelix.Viper.Object.Functions.ImplementationConstraints;

public class ConditionalConstraint : ImplementationConstraint
{
    public string Expression { get; }

    public ConditionalConstraint(string expression)
    {
        Expression = expression;
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        // Only a boxed bool true passes; false, null and any non-bool result all fail.
        if (parser.Evaluate(Expression, true) is not true)
        {
            return ConstraintResult.Failed;
        }

        return ConstraintResult.Accepted;
    }

    public override string ToString(IExpressionParser parser)
    {
        return "Conditional " + Expression;
    }
}
