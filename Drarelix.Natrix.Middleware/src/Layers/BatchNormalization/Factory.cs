/*
 * Folds batch normalization into a single multiply-add on the input. The scale is
 * gamma/sqrt(variance+epsilon) and the shift is beta - gamma*mean/sqrt(variance+epsilon), with a
 * null gamma acting as one and a null beta as zero. Both are stored as read-only buffers with
 * fresh ids, and input*scale+shift is written to output.
 */
using System;

using Drarelix.Natrix.Middleware.Math;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Middleware.Math.Mul;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Middleware.Layers.BatchNormalization
{
    public static class Factory
    {
        public static void Build(
            IFunctionScope scope,
            IArrayBuffer input,
            Array gamma,
            Array beta,
            Array mean,
            Array variance,
            double epsilon,
            IArrayBuffer output
        )
        {
            // Holds the standard deviation sqrt(variance + epsilon), so variance 3 with epsilon 1
            // gives 2.
            var gammaDividedBySts = variance.Add(epsilon).Sqrt();
            Array multiply, subtract;

            if (gamma == null)
            {
                // Without gamma the scale is 1/std and the shift is -mean/std.
                multiply = gammaDividedBySts.Map(i => 1d / (dynamic)i);
                subtract = mean.Map(i => -(dynamic)i).Div(gammaDividedBySts);
            }
            else
            {
                multiply = gamma.Div(gammaDividedBySts);
                subtract = gamma.Mul(-1d).Mul(mean).Div(gammaDividedBySts);
            }

            if (beta != null)
            {
                subtract = subtract.Add(beta);
            }

            var gammaToMul = multiply.ToReadonlyBuffer(scope.IdFactory.NextId());
            var gammaToAdd = subtract.ToReadonlyBuffer(scope.IdFactory.NextId());

            // When the per-channel length matches the input's second dimension instead of its
            // first, both buffers get an inner dimension of 1.
            if (gammaToMul.Shape[0] != input.Shape[0] && gammaToMul.Shape[0] == input.Shape[1])
            {
                gammaToMul.Shape.AddInner(1);
                gammaToAdd.Shape.AddInner(1);
            }

            // Mul passes a null output, so its result is a temporary that Add then combines with
            // the shift and writes into output.
            scope.Add(scope.Mul(input, gammaToMul, null, false), gammaToAdd, output, false);
        }
    }
}
