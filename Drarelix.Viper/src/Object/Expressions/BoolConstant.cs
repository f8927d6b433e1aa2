/*
 * Wraps a bool as a compile constant whose string form is bool.ToString, giving "True" or "False".
 */
namespace Drarelix.Viper.Object.Expressions;

public class BoolConstant : ICompileConstant
{
    public bool Value { get; }
    public string? StringValue => Value.ToString();

    public BoolConstant(bool value)
    {
        Value = value;
    }
}
