/*
 * Wraps a double as a compile constant; StringValue formats with the invariant culture, so 0.5
 * always renders as "0.5".
 */
using System.Globalization;

namespace Drarelix.Natrix.Object.Expressions
{
    public class DoubleConstant : ICompileConstant
    {
        public double Value { get; }

        public string StringValue => Value.ToString(CultureInfo.InvariantCulture);

        public DoubleConstant(double value)
        {
            Value = value;
        }
    }
}
