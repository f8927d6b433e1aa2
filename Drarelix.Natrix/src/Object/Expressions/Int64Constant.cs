/*
 * Wraps a settable long as a compile constant of type Int64. StringValue and ToString both read
 * Value at call time, so changing Value changes both.
 */
using System;

namespace Drarelix.Natrix.Object.Expressions
{
    public class Int64Constant : ICompileConstant
    {
        public long Value { get; set; }

        public string StringValue => Value.ToString();

        public Int64Constant(long value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public ValueType Type => ValueType.Int64;
    }
}
