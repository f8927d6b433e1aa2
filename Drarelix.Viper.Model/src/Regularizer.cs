using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a regularizer.
    /// </summary>
    public sealed record Regularizer(Model.Regularizer? DefaultValue) : ParameterValueContract(ParameterValueType.Regularizer)
    {
        /// <summary>
        /// The default contract for regularizer values.
        /// </summary>
        public static readonly Regularizer Default = new((Model.Regularizer?)null);
    }
}
