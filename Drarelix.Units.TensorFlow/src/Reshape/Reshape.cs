/*
 * Produces the reshaped layer output as a TensorView of the input with the given shape. Build adds
 * nothing to scope, so this layer contributes no step of its own.
 */
using Brirotra;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using Lib = System.ValueTuple<Drarelix.Viper.Api.IUnitResolver, string>;

namespace Drarelix.Units.TensorFlow.Layers.Reshape
{
    public static class Reshape
    {
        public static void Build(IFunctionScope scope, ITensor input, Shape shape, out ITensor output)
        {
            output = new TensorView(input, shape);
        }

    }
}
