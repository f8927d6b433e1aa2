using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A literal in a unit expression: a number, a string or a bool.
    /// </summary>
    public class ConstantExpression : IResourceExpression
    {
        public object Value { get; }

        public ConstantExpression(object value)
        {
            Value = value;
        }

        public object Evaluate(IExpressionParser environment, bool evalLazy = false)
        {
            return Value;
        }
    }
}
