/*
 * Represents null as a compile constant, so its string form is null too.
 */
namespace Drarelix.Viper.Object.Expressions;

public class NullConstant : ICompileConstant
{
    public string? StringValue => null;
}
