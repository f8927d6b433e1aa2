/*
 * Folds batch normalization into one scale and shift. Per-channel weight and bias arrays are
 * computed ahead of time from gamma, beta, mean, variance and epsilon, then turned into read-only
 * buffers. The graph gets a single multiply of the input by the weight, followed by an add of the
 * bias into output.
 */
using System;

using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;
using Drarelix.Units.Math.Api;

using static Brirotra.Dimension;

namespace Drarelix.Units.TensorFlow.Layers.BatchNormalization
{
    public static class BatchNormalization
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib, ITensor input,
            Array gamma, Array beta, Array mean, Array variance, double epsilon, ITensor output)
        {
            // This is the per-channel divisor sqrt(variance + epsilon), shared by weight and bias;
            // for example, variance 3 and epsilon 1 give 2.
            var varianceEpsilon = variance.Add(epsilon).Sqrt();

            Array weight;
            Array bias;
            if (gamma is null)
            {
                weight = varianceEpsilon.Map(i => 1d / (dynamic)i);
                bias = mean.Map(i => -(dynamic)i).Div(varianceEpsilon);
            }
            else
            {
                weight = gamma.Div(varianceEpsilon);

                // The bias is -gamma*mean/divisor. With gamma 4, mean 1 and divisor 2, the weight
                // is 2 and the bias is -2; a beta of 0.5 then makes the bias -1.5.
                bias = gamma.Mul(-1).Mul(mean).Div(varianceEpsilon);
            }
            if (beta is not null)
            {
                bias = bias.Add(beta);
            }

            var weightBuffer = weight.ToReadonlyBuffer();
            var biasBuffer = bias.ToReadonlyBuffer();
            // Kind of hacky... We probably want to have some smarter
            // design pattern to check whether expressions are compatible or not.
            // Or just update Viper to have different notions of addition and multiplication?
            if (weightBuffer.Shape[0] != input.Shape[0] && weightBuffer.Shape[0] == input.Shape[1])
            {
                // Both buffers get an inner identity dimension when their length matches the
                // input's second axis rather than its first.
                weightBuffer.Shape.AddInner(Dimension.Identity);
                biasBuffer.Shape.AddInner(Dimension.Identity);
            }
            scope.Add(lib, scope.Mul(lib, input, weightBuffer), biasBuffer, output);
        }
    }
}
