/*
 * Adds a Max unit call via lib along the given axis, binding input and output, which both default
 * to null, by name.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class MaxExtensions
{
    public static ITensor Max(
        this IFunctionScope scope,
        IUnitResolver lib,
        int axis,
        ITensor input = null,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Max",
            ("input", input), ("axis", axis), ("output", output));
}
