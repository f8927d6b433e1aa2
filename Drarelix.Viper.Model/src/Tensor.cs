using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a <see cref="Drarelix.Viper.Object.Expressions.ITensor"/> value.
    /// </summary>
    public sealed record Tensor() : ParameterValueContract(ParameterValueType.Tensor)
    {
        /// <summary>
        /// The default contract for tensor values.
        /// </summary>
        public static readonly Tensor Default = new();
    }
}
