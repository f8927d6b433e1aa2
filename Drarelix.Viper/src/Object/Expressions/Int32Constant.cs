/*
 * Wraps a settable 32-bit integer as a compile constant reporting ImValueType.Int32; StringValue
 * and ToString both give its decimal text.
 */
namespace Drarelix.Viper.Object.Expressions;

public class Int32Constant : ICompileConstant
{
    public int Value { get; set; }
    public string? StringValue => Value.ToString();


    public Int32Constant(int value)
    {
        Value = value;
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public ImValueType Type => ImValueType.Int32;
}
