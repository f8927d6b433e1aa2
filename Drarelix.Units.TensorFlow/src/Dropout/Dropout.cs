/*
 * Passes the input tensor through as the output; no mask or scaling is built.
 */
using Brirotra;

using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.TensorFlow.Layers.Dropout
{
    public static class Dropout
    {
        public static void Build(ITensor input, out ITensor output)
        {
            output = input;
        }
    }
}
