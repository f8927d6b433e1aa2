/*
 * Adds a Scale unit call via lib; the float value is bound under the argument name A, alongside
 * the required input and an optional output.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class ScaleExtensions
{
    public static ITensor Scale(
        this IFunctionScope scope,
        IUnitResolver lib,
        float value,
        ITensorReference input,
        ITensorReference output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Scale",
            ("A", value), ("input", input), ("output", output));
}
