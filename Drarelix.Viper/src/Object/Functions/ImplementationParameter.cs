/*
 * Pairs a function parameter with an optional alias, which is null unless given; both values can
 * be replaced later.
 */
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Object.Functions;

public class ImplementationParameter
{
    public string? Alias { get; set; }
    public FunctionParameter Parameter { get; set; }


    public ImplementationParameter(FunctionParameter parameter, string @alias = null)
    {
        Parameter = parameter;
        Alias = alias;
    }
}
