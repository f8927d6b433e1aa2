/*
 * Builds a fully connected layer. The weight is buffered as a [units, input length] matrix and
 * DotT multiplies it with the input. The bias, buffered with shape [units], is added when present.
 * Axis 1 is then dropped from the result shape, and the named activation produces output.
 */
using System;

using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;
using Drarelix.Units.Math.Api;
using Drarelix.Units.TensorFlow.Api;
// Weights are serialized an array of shape [ output_size, input_size ]. 

namespace Drarelix.Units.TensorFlow.Layers.Dense
{
    public static class Dense
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib, ITensor input, int units, Array weight, Array bias, string activation, out ITensor output)
        {
            var wT = weight.Transpose(new[] { 0, 1 });
            var w = new Brirotra.Shape { new Brirotra.Dimension(units), input.Shape[0] };
            var wTBuffer = wT.ToReadonlyBuffer(w);

            var dotOutput = bias != null ? scope.Add(lib, DotTExtensions.DotT(scope, lib, wTBuffer, input), bias.ToReadonlyBuffer(new Shape(units))) : DotTExtensions.DotT(scope, lib, wTBuffer, input);
            dotOutput.Shape.Remove(1);
            output = ActivationExtensions.Activation(scope, lib, activation, dotOutput);
        }
    }
}
