/*
 * Wraps double and float values as compile constants whose string form uses the invariant culture,
 * so 1.5 always prints with a dot whatever the current locale.
 */
using System.Globalization;

namespace Drarelix.Viper.Object.Expressions;

public class DoubleConstant : ICompileConstant
{
    public double Value { get; }
    public string StringValue => Value.ToString(CultureInfo.InvariantCulture);

    public DoubleConstant(double value)
    {
        Value = value;
    }
}

public class FloatConstant : ICompileConstant
{
    public float Value { get; }
    public string StringValue => Value.ToString(CultureInfo.InvariantCulture);

    public FloatConstant(float value)
    {
        Value = value;
    }
}
