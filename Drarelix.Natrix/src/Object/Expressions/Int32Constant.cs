/*
 * Wraps a settable int as a compile constant of type Int32. StringValue and ToString both read
 * Value at call time, so changing Value changes both.
 */
using System;

namespace Drarelix.Natrix.Object.Expressions
{
    public class Int32Constant : ICompileConstant
    {
        public int Value { get; set; }

        public string StringValue => Value.ToString();

        public Int32Constant(int value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public ValueType Type => ValueType.Int32;
    }
}
