/*
 * Holds one named argument of a function call: the parameter name it binds, fixed at construction,
 * and a replaceable expression value, printed as name = value.
 */
using Drarelix.Natrix.Object.Expressions;
using System;

namespace Drarelix.Natrix.Object.Statements
{
    public class CallArgument
    {
        public string Name { get; }
        public IExpression Value { get; set; }

        public CallArgument(string name, IExpression value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Name} = {Value}";
        }

    }
}
