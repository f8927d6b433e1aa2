/*
 * Adds a DotT unit call via lib with operand tensors a and b and an optional output, each bound
 * under its argument name.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class DotTExtensions
{
    public static ITensor DotT(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor a,
        ITensor b,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.DotT",
            ("a", a), ("b", b), ("output", output));
}
