/*
 * Adds a Div unit call to the scope via lib, binding tensors a and b and an optional output by
 * name.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class DivExtensions
{
    public static ITensor Div(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor a,
        ITensor b,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Div",
            ("a", a), ("b", b), ("output", output));
}
