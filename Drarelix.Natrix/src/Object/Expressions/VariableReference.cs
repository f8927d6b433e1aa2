using System;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A name in a unit expression, looked up in the parser's values.
    /// </summary>
    public class VariableReference : IResourceExpression
    {
        public string Name { get; }

        public VariableReference(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A lazy value is evaluated only when evalLazy is set; otherwise it is returned as it is.
        /// </summary>
        public object Evaluate(IExpressionParser environment, bool evalLazy = false)
        {
            if (!environment.TryGetValue(Name, out var value))
            {
                throw new FormatException("Unknown name '" + Name + "'.");
            }

            if (evalLazy && value is LazyExpression lazy)
            {
                return environment.Evaluate(lazy.Expression, true);
            }

            return value;
        }
    }
}
