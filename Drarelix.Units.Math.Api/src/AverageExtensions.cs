/*
 * Adds an Average unit call via lib over the given axis; unlike most sibling helpers, input and
 * output are tensor references, and both default to null.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class AverageExtensions
{
    public static ITensor Average(
        this IFunctionScope scope,
        IUnitResolver lib,
        int axis,
        ITensorReference input = null,
        ITensorReference output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Average",
            ("axis", axis), ("input", input), ("output", output));
}
