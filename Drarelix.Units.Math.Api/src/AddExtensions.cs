/*
 * Adds an Add unit call to the scope, resolving the unit through lib and binding a, b and an
 * optional output tensor by name.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class AddExtensions
{
    public static ITensor Add(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor a,
        ITensor b,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Add",
            ("a", a), ("b", b), ("output", output));
}
