/*
 * Produces the layer output as a TensorView over the incoming tensor with the requested shape.
 * Build emits no statements into scope, so this layer adds no step of its own.
 */
using Brirotra;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Parser;
using Drarelix.Viper.Utils;
using System;
using Lib = System.ValueTuple<Drarelix.Viper.Api.IUnitResolver, string>;

namespace Drarelix.Units.TensorFlow.Layers.Input
{
    public static class Input
    {
        public static void Build(IFunctionScope scope, ITensor input, Shape shape, out ITensor output)
        {
            output = new TensorView(input, shape);
        }

    }
}
