/*
 * Pairs a parameter name with the CLR type it carries, as an expression node; both values are set
 * by the constructor.
 */
namespace Drarelix.Viper.Object.Expressions;

public class InteropParameter : IExpression
{
    public string Name { get; private set; }
    public Type CliType { get; private set; }
    

    public InteropParameter(string name, Type type)
    {
        Name = name;
        CliType = type;
    }
}
