/*
 * Exposes the input through a TensorView with a single dimension that holds all input.Shape.Flat
 * elements.
 */
using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.TensorFlow.Layers.Flatten
{
    public static class Flatten
    {
        public static void Build(ITensor input, out ITensor output)
        {
            output = new TensorView(input, new Shape(input.Shape.Flat));
        }
    }
}
