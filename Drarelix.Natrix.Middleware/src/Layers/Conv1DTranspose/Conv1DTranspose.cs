/*
 * Builds a one-dimensional transposed convolution. A stride of 1 reuses the flat convolution unit
 * with a mirrored kernel and symmetric padding. Larger strides go to the dilated unit, which takes
 * the stride as its dilation plus a start offset and phase derived from kernel size, stride and
 * padding. Either result then gets the optional bias and the activation, written into the output.
 */
using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.Middleware.Math;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using System;

namespace Drarelix.Natrix.Middleware.Layers.Conv1DTranspose
{
    public static class Conv1DTranspose
    {
        public static void BuildGraph(IFunctionScope scope, IArrayBuffer input, System.Array weight, int kernelSize, string padding, int strides, int filters, System.Array bias, string activation, IArrayBuffer output)
        {
            // Moves the first kernel axis to the end, and both units receive this layout.
            var kernelArray = weight.Transpose(1, 2, 0);
            var input_length = input.Shape[0];
            var channels = input.Shape[1];
            var output_length = output.Shape[1];

            IArrayBuffer x;
            if (strides == 1)
            {
                // Transpose convolution with stride=1 is actually just a regular
                // convolution with all the weights flipped
                kernelArray = kernelArray.Mirror(1);
                // Rounded up and clamped at 0, where the forward Conv1D rounds down.
                var padding_amount = (int)System.Math.Ceiling((double)(System.Math.Max(output_length - 1 + kernelSize - channels, 0)) / 2);

                x = scope.CallFunctionUnit(false, "Core.Layers.Conv1D.Flat",
                    ("input", input), ("filters", filters), ("full_kernel_size", kernelSize * input_length), ("full_stride", input_length),
                    ("top", padding_amount * input_length), ("bottom", (padding_amount + channels) * input_length), ("n_output_rows", output_length), ("weight", kernelArray.ToReadonlyBuffer(scope.IdFactory.NextId())), ("output", output)
                 );
            }
            else
            {
                // For example, kernel 5 and stride 2 give phase -3 and padding floor(3 / 2) = 1,
                // and "same" turns these into start 1 and phase -2. Any padding other than "same"
                // keeps start 0 and the unshifted phase.
                int start = 0;
                int phase = strides - kernelSize;
                // Clamped at 0, so a kernel no larger than the stride adds no shift.
                var padding_amount = (int)System.Math.Floor((double)(System.Math.Max(kernelSize - strides, 0)) / 2);

                if (padding == "same")
                {
                    start += padding_amount;
                    phase += padding_amount;
                }

                x = scope.CallFunctionUnit(false, "Core.Layers.Conv1D.Diluted",
                    ("input", input), ("weight", kernelArray.ToReadonlyBuffer(scope.IdFactory.NextId())), ("output", output),
                    ("kernel_size", kernelSize), ("dilation", strides), ("output_size", output_length), ("output_channels", filters),
                    ("start", start), ("phase", phase)
                 );
            }

            if (bias != null)
            {
                var biasBuffer = bias.ToReadonlyBuffer(scope.IdFactory.NextId());
                x = scope.Add(x, biasBuffer);
            }

            scope.Activation(activation, x, output);
        }
    }
}
