/*
 * Wraps a string as a compile constant, storing it directly as the string form.
 */
namespace Drarelix.Viper.Object.Expressions;

public class StringConstant : ICompileConstant
{
    public string? StringValue { get; }

    public StringConstant(string value)
    {
        StringValue = value;
    }
}
