/*
 * Wraps an identifier as a compile constant whose string form is the identifier itself.
 */
namespace Drarelix.Viper.Object.Expressions;

public class IdentifierConstant : ICompileConstant
{
    public string Identifier { get; }
    public string? StringValue => Identifier;

    public IdentifierConstant(string identifier)
    {
        Identifier = identifier;
    }
}
