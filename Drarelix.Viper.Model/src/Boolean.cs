using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a simple boolean.
    /// </summary>
    public sealed record Boolean(bool DefaultValue, ValueOptions<bool>? Options)
        : ParameterValueContract(ParameterValueType.Boolean)
    {
        /// <summary>
        /// The default contract for boolean values.
        /// </summary>
        public static readonly Boolean Default = new(DefaultValue: false, Options: null);
    }
}
