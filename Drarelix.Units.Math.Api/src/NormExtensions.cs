/*
 * Adds a Norm unit call via lib along the given int axis, binding input and output by name; both
 * tensors default to null.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class NormExtensions
{
    public static ITensor Norm(
        this IFunctionScope scope,
        IUnitResolver lib,
        int axis,
        ITensor input = null,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Norm",
            ("input", input), ("axis", axis), ("output", output));
}
