using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a string value.
    /// </summary>
    public sealed record String(string? DefaultValue, ValueOptions<string>? Options, bool IsPassword = false) :
        ParameterValueContract(ParameterValueType.String)
    {
        /// <summary>
        /// The default contract for string values.
        /// </summary>
        public static readonly String Default = new(DefaultValue: null, Options: null);
    }
}
