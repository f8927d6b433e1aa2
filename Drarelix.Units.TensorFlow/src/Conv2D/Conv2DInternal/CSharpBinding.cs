/*
 * Extension method that calls the Conv2DInternal function unit by name, passing each argument
 * under the unit's parameter name. When output is left default, the unit's returned tensor is the
 * result, which lets Conv2D chain the bias and activation after it.
 */
using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;
using Drarelix.Units.Math.Api;

using static Brirotra.Dimension;

namespace Drarelix.Units.TensorFlow.Layers.Conv2D.Conv2DInternal
{
    public static class CSharpBinding
    {
        public static ITensor Conv2DInternal(this IFunctionScope scope, IUnitResolver lib,
            ITensor input, int filters, Shape kernelSize, Shape strides, string padding,
            ITensor weightBuffer, ITensor output = default)
        {
            return scope.CallFunctionUnit(lib, "Drarelix.Units.TensorFlow.Layers.Conv2D.Conv2DInternal",
                ("input", input), ("filters", filters), ("kernel_size", kernelSize), ("strides", strides),
                ("padding", padding), ("weight", weightBuffer), ("output", output)
            );
        }
    }
}
