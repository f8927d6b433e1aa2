/*
 * Wraps a string as a compile constant whose StringValue is that string, null included.
 */
using System;

namespace Drarelix.Natrix.Object.Expressions
{
    public class StringConstant : ICompileConstant
    {
        public string StringValue { get; }

        public StringConstant(string value)
        {
            StringValue = value;
        }
    }
}
