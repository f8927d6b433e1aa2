/*
 * Adds a Sub unit call via lib that binds tensor references a, b and an optional output; the
 * same-named overload taking a float first targets SubFromConstant instead.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class SubExtensions
{
    public static ITensor Sub(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensorReference a,
        ITensorReference b,
        ITensorReference output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Sub",
            ("a", a), ("b", b), ("output", output));
}
