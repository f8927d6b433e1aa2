/*
 * Shares the Sub method name with SubExtensions but calls the SubFromConstant unit via lib,
 * binding the float value as A with the input and an optional output.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class SubFromConstantExtensions
{
    public static ITensor Sub(
        this IFunctionScope scope,
        IUnitResolver lib,
        float value,
        ITensorReference input,
        ITensorReference output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.SubFromConstant",
            ("A", value), ("input", input), ("output", output));
}
