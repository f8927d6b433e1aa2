/*
 * Builds a transposed 1D convolution. Stride 1 is done as an ordinary flat convolution, with the
 * kernel mirrored along its second axis and padding rounded up. Larger strides go to a dilated
 * convolution unit, which gets the stride as its dilation plus start and phase offsets. Bias and
 * activation are then applied into output.
 */
using System;

using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;
using Drarelix.Units.TensorFlow.Api;
using Microsoft.CSharp.RuntimeBinder;
using Drarelix.Units.Math.Api;

using static Brirotra.Dimension;

// Good explanation on how strides/dilation works in TF Transposed convolution
// https://github.com/PaddlePaddle/Paddle/issues/26318

namespace Drarelix.Units.TensorFlow.Layers.Conv1DTranspose
{
    public static class Conv1DTranspose
    {
        public static void BuildGraph(IFunctionScope scope, IUnitResolver lib,
            ITensor input, Array weight, int kernelSize, string padding, int strides, int filters, Array bias,
            string activation, ITensor output)
        {
            // transpose from shape [C,A,B] => [B,A,C] 
            var weightTransposed = weight.Transpose(new[] { 1, 2, 0 });

            var channels = (int)input.Shape[0];
            var inputSize = (int)input.Shape[1];
            var outputSize = (int)output.Shape[1];

            ITensor layerOutput;
            if (strides == 1)
            {
                // Mirroring reverses the kernel taps, which turns the transposed convolution into
                // a plain one when the stride is 1.
                weightTransposed = weightTransposed.Mirror(1);
                // Rounds up, unlike Conv1D; for example, output 12, kernel 3 and input 10 give
                // ceil(4/2) = 2 time steps.
                var top = (int)System.Math.Ceiling(System.Math.Max(outputSize - 1 + kernelSize - inputSize, 0) / 2.0);
                layerOutput = scope.CallFunctionUnit(lib, "Drarelix.Units.TensorFlow.Layers.Conv1D.Conv1DFlat",
                    ("input", input), ("filters", filters),
                    ("full_kernel_size", kernelSize * channels), ("full_stride", channels),
                    ("top", top * channels), ("bottom", (top + inputSize) * channels),
                    ("n_output_rows", outputSize),
                    ("weight", weightTransposed.ToReadonlyBuffer()),
                    ("output", output)
                );
            }
            else
            {
                // These offsets are passed as start and phase; with 'valid' padding they are 0 and
                // strides - kernelSize.
                var startZeros = 0;
                var endZeros = strides - kernelSize;
                // This is half the kernel overhang beyond the stride, rounded down. For example,
                // kernel 4 and strides 2 give start 1, so 'same' padding passes start 1 and phase
                // 2-4+1 = -1.
                var start = (int)System.Math.Floor(System.Math.Max(kernelSize - strides, 0) / 2.0);
                if (padding == "same")
                {
                    startZeros += start;
                    endZeros += start;
                }

                layerOutput = scope.CallFunctionUnit(lib, "Drarelix.Units.TensorFlow.Layers.Conv1D.Conv1DDiluted",
                    ("input", input), ("weight", weightTransposed.ToReadonlyBuffer()),
                    ("output", output), ("kernel_size", kernelSize), ("dilation", strides),
                    ("output_size", outputSize), ("output_channels", filters),
                    ("start", startZeros), ("phase", endZeros)
                );
            }

            if (bias is not null)
            {
                layerOutput = scope.Add(lib, layerOutput, bias.ToReadonlyBuffer());
            }

            ActivationExtensions.Activation(scope, lib, activation, layerOutput, output);
        }
    }
}
