/*
 * Adds a Reshape unit call via lib; the buffer parameter is bound as the unit's input argument
 * together with the target Shape, and no output is passed.
 */
using Brirotra;
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class ReshapeExtensions
{
    public static ITensor Reshape(
        this IFunctionScope scope,
        IUnitResolver lib,
        Shape shape,
        ITensorReference buffer = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Reshape",
            ("input", buffer), ("shape", shape));
}
