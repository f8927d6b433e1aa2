/*
 * Adds a Pow unit call via lib that binds input, exponent and output; an omitted exponent is sent
 * as 10, so squaring needs an explicit exponent of 2.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class PowExtensions
{
    public static ITensor Pow(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor input = null,
        float exponent = 10,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Pow",
            ("input", input),
            ("exponent", exponent),
            ("output", output)
        );
}
