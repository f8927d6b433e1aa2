/*
 * Wraps a float as a compile constant; StringValue formats with the invariant culture, so 0.5f
 * always renders as "0.5".
 */
using System.Globalization;

namespace Drarelix.Natrix.Object.Expressions
{
    public class FloatConstant : ICompileConstant
    {
        public float Value { get; }

        public string StringValue =>  Value.ToString(CultureInfo.InvariantCulture);

        public FloatConstant(float value)
        {
            Value = value;
        }
    }
}
