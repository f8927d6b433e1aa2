/*
 * Builds a one-dimensional convolution layer into a function scope. It reorders the kernel and
 * works out symmetric padding from the input and output lengths. It then calls the flat
 * convolution unit, adds the optional bias and applies the activation into the output buffer. Only
 * "same" and "valid" padding and a dilation rate of 1 are accepted, and anything else throws.
 */
using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.Middleware.Math;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using System;

namespace Drarelix.Natrix.Middleware.Layers.Conv1D
{
    public static class Factory
    {
        public static void Build(IFunctionScope scope, IArrayBuffer input, System.Array weight, System.Array bias, string activation, string padding, int filters, int kernelSize, int strides, int dilationRate, IArrayBuffer output)
        {
            // Swaps the last two kernel axes, leaving the first in place.
            var kernelArray = weight.Transpose(0, 2, 1);

            if (padding != "same" && padding != "valid")
                throw new System.ArgumentException("Unsupported padding '" + padding + "'. Only padding 'same' and 'valid' is supported.");

            var nb_output = output.Shape[1];
            var nb_input = input.Shape[1];
            var channels = input.Shape[0];
            // Half the total padding, rounded down and clamped at 0. For example, output 10,
            // stride 1, kernel 3 and input 10 give (9 + 3 - 10) / 2 = 1.
            var padding_amount = (int)System.Math.Floor((double)(System.Math.Max((nb_output - 1) * strides + kernelSize - nb_input, 0)) / 2);
            IArrayBuffer exp;
            // The flat unit walks the input as one run, so kernel size, stride and padding bounds
            // are all scaled by channels. With 4 channels, padding 1 and length 10, top is 4 and
            // bottom is 44.
            if (dilationRate == 1)
                exp = scope.CallFunctionUnit(false, "Core.Layers.Conv1D.Flat",
                    ("input", input), ("filters", filters), ("full_kernel_size", kernelSize * channels), ("full_stride", strides * channels),
                    ("top", padding_amount * channels), ("bottom", (padding_amount + nb_input) * channels), ("n_output_rows", nb_output), ("weight", kernelArray.ToReadonlyBuffer(scope.IdFactory.NextId())), ("output", output)
                 );
            else
                throw new NotImplementedException();


            if (bias != null)
            {
                var biasBuffer = bias.ToReadonlyBuffer(scope.IdFactory.NextId());
                exp = scope.Add(exp, biasBuffer);
            }

            scope.Activation(activation, exp, output);
        }
    }
}
