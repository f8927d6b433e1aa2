/*
 * Wraps a settable 64-bit integer as a compile constant reporting ImValueType.Int64; StringValue
 * and ToString both give its decimal text.
 */
namespace Drarelix.Viper.Object.Expressions;

public class Int64Constant : ICompileConstant
{
    public long Value { get; set; }
    public string? StringValue => Value.ToString();


    public Int64Constant(long value)
    {
        Value = value;
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public ImValueType Type => ImValueType.Int64;
}
