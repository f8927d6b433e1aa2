/*
 * Adds a Prod unit call via lib along the given axis, binding axis, input and output by name;
 * input and output default to null.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class ProdExtensions
{
    public static ITensor Prod(
        this IFunctionScope scope,
        IUnitResolver lib,
        int axis,
        ITensor input = null,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Prod",
            ("axis", axis), ("input", input), ("output", output));
}
