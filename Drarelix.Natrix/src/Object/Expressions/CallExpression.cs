using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A function or operator call in a unit expression. For a member call such as x.f(y) the
    /// receiver x is the first child.
    /// </summary>
    public class CallExpression : IResourceExpression
    {
        private static readonly string[] BinaryOperators = { "+", "-", "*", "/", "%", "==", "!=", "<", ">", "<=", ">=", "&&", "||" };

        public string Name { get; }

        public IReadOnlyList<IResourceExpression> Children { get; }

        public CallExpression(string name, params IResourceExpression[] children)
        {
            Name = name;
            Children = children;
        }

        public bool IsBinary()
        {
            return Children.Count == 2 && BinaryOperators.Contains(Name);
        }

        /// <summary>
        /// The logical operators and the conditional evaluate only the children they need.
        /// </summary>
        public object Evaluate(IExpressionParser environment, bool evalLazy = false)
        {
            switch (Name)
            {
                case "&&":
                    return (bool)Children[0].Evaluate(environment, evalLazy) && (bool)Children[1].Evaluate(environment, evalLazy);
                case "||":
                    return (bool)Children[0].Evaluate(environment, evalLazy) || (bool)Children[1].Evaluate(environment, evalLazy);
                case "?:":
                    return (bool)Children[0].Evaluate(environment, evalLazy) ? Children[1].Evaluate(environment, evalLazy) : Children[2].Evaluate(environment, evalLazy);
            }

            return environment.RunFunction(Name, Children.Select(x => x.Evaluate(environment, evalLazy)).ToArray());
        }
    }
}
