/*
 * Adds a Log unit call via lib; the C# parameter logBase is bound to the unit argument named base,
 * and an omitted base is sent as 10.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class LogExtensions
{
    public static ITensor Log(
        this IFunctionScope scope,
        IUnitResolver lib,
        ITensor input = null,
        float logBase = 10,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Log",
            ("input", input),
            ("base", logBase),
            ("output", output)
        );
}
