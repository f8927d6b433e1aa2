/*
 * Builds a one-dimensional convolution as a call to a flat convolution unit that works on element
 * offsets, then adds an optional bias and applies the named activation into output. Padding must
 * be 'same' or 'valid'. Both values go through the same padding formula, driven by the output
 * length already on the output tensor.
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

namespace Drarelix.Units.TensorFlow.Layers.Conv1D
{
    public static class Conv1D
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib,
            ITensor input, Array weight, Array bias, string activation,
            string padding, int filters, int kernelSize, int strides, int dilationRate, ITensor output)
        {
            var weightTransposed = weight.Transpose(new[] { 0, 2, 1 });

            if ((padding != "same") && (padding != "valid")) throw new ArgumentException($"Unsupported padding '{padding}'. Only padding 'same' and 'valid' is supported.");

            var outputSize = (int)output.Shape[1];
            var temporalSize = (int)input.Shape[1];
            var channelSize = (int)input.Shape[0];
            // Leading padding in time steps is half the shortfall, rounded down; for example,
            // output 10, stride 1, kernel 3 and input 10 give (9+3-10)/2 = 1.
            var top = (int)System.Math.Floor(System.Math.Max((outputSize - 1) * strides + kernelSize - temporalSize, 0) / 2.0);

            ITensor convOutput;
            if (dilationRate == 1)
            {
                // Each time-step quantity is multiplied by channelSize because the unit counts
                // flat elements. Output is left default so the unit returns a new tensor, which
                // the bias and activation steps then use.
                convOutput = scope.CallFunctionUnit(lib, "Drarelix.Units.TensorFlow.Layers.Conv1D.Conv1DFlat",
                    ("input", input), ("filters", filters),
                    ("full_kernel_size", kernelSize * channelSize), ("full_stride", strides * channelSize),
                    ("top", top * channelSize), ("bottom", (top + temporalSize) * channelSize),
                    ("n_output_rows", outputSize),
                    ("weight", weightTransposed.ToReadonlyBuffer()),
                    ("output", default)
                );
            }
            else
            {
                throw new NotImplementedException();
            }

            if (bias != default)
            {
                var biasBuffer = bias.ToReadonlyBuffer();
                convOutput = scope.Add(lib, convOutput, biasBuffer);
            }
            ActivationExtensions.Activation(scope, lib, activation, convOutput, output);
        }
    }
}
