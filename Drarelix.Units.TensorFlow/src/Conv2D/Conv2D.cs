/*
 * Builds a 2D convolution through the Conv2DInternal unit with the weight axes reordered. The bias
 * is added when given, and an activation is applied only when one is named. Each of the four
 * combinations writes straight into output, so no activation unit is built when it would do
 * nothing.
 */
using System;

using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;
using Drarelix.Units.TensorFlow.Api;
using Drarelix.Units.Math.Api;

using static Brirotra.Dimension;
using Drarelix.Units.TensorFlow.Layers.Conv2D.Conv2DInternal;

namespace Drarelix.Units.TensorFlow.Layers.Conv2D
{
    public static class Conv2D
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib,
            ITensor input, Array weight, Array bias, string activation,
            string padding, int filters, Shape kernelSize, Shape strides, ITensor output)
        {
            // Swaps weight axes 1 and 3, keeping axes 0 and 2, before buffering.
            var weightBuffer = weight.Transpose(new[] { 0, 3, 2, 1 }).ToReadonlyBuffer();

            if ((padding != "same") && (padding != "valid")) throw new ArgumentException($"Unsupported padding '{padding}'. Only padding 'same' and 'valid' is supported.");
            // A null or blank activation, 'none' and 'linear' all mean that no activation is
            // applied.
            var useActivation = (!string.IsNullOrWhiteSpace(activation)) && activation != "none" && activation != "linear";
            if (bias is null)
            {
                if (!useActivation) scope.Conv2DInternal(lib, input, filters, kernelSize, strides, padding, weightBuffer, output);
                else ActivationExtensions.Activation(scope, lib, activation, scope.Conv2DInternal(lib, input, filters, kernelSize, strides, padding, weightBuffer), output);
            }
            else
            {
                // Without an activation the sum goes to output; otherwise a fresh tensor feeds the
                // activation.
                var conv = scope.Conv2DInternal(lib, input, filters, kernelSize, strides, padding, weightBuffer);
                var biasBuffer = bias.ToReadonlyBuffer();
                if (!useActivation) scope.Add(lib, conv, biasBuffer, output);
                else ActivationExtensions.Activation(scope, lib, activation, scope.Add(lib, conv, biasBuffer), output);
            }
        }
    }
}
