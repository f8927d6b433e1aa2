namespace Drarelix.Units.TensorFlow.Api
{
    using Drarelix.Viper.Object;
    using Drarelix.Viper.Api;
    using Drarelix.Viper.Object.Expressions;

    public static class ActivationExtensions
    {
        public static ITensor Activation(this IFunctionScope scope, IUnitResolver lib, string activation, ITensor input, ITensor output = null)
        {
            return scope.CallFunctionUnit(lib, "Drarelix.Units.TensorFlow.Layers.Activation", 
                (nameof(input), input), (nameof(activation), activation), (nameof(output), output));
        }
    }
}
