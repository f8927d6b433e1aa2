/*
 * Adds a Mul unit call to the scope via lib, binding tensors a and b and an optional output by
 * name.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class MulExtensions
{
    public static ITensor Mul(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor a,
        ITensor b,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Mul",
            ("a", a), ("b", b), ("output", output));
}
