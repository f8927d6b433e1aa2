/*
 * Adds a Clip unit call via lib that binds input, min, max and output by name; omitted bounds are
 * passed as float.MinValue and float.MaxValue.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class ClipExtensions
{
    public static ITensor Clip(
        this IFunctionScope scope,
        IUnitResolver lib,
        float min = -3.4028235E+38f,
        float max = 3.4028235E+38f,
        ITensorReference input = null,
        ITensorReference output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Clip",
            ("input", input), ("min", min), ("max", max), ("output", output));
}
