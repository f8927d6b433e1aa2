/*
 * Adds an Argmax unit call to the scope via lib, binding input, the int axis and output by name;
 * input and output default to null.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Math.Api;

public static class ArgmaxExtensions
{
    public static ITensor Argmax(
        this IFunctionScope scope,
        IUnitResolver lib,
        int axis,
        ITensor input = null,
        ITensor output = null) =>
        scope.CallFunctionUnit(lib, "Drarelix.Units.Math.Argmax",
            ("input", input), ("axis", axis), ("output", output));
}
