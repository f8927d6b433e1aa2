/*
 * Accepts the constraint only when the parser evaluates the stored expression to the boolean true;
 * ToString shows the raw expression text.
 */
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

public class ConditionalConstraint : ImplementationConstraint
{
    public string Expression { get; }

    public ConditionalConstraint(string expression)
    {
        Expression = expression;
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        // Equals needs a boxed bool true, so a non-boolean result such as 1 fails.
        if (Equals(parser.Evaluate(Expression, true), true) == false)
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
