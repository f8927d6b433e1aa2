using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a simple real.
    /// </summary>
    public sealed record Real(double DefaultValue, double? MinValue, double? MaxValue, ValueOptions<double>? Options)
        : ParameterValueContract(ParameterValueType.Real)
    {
        /// <summary>
        /// The default contract for real values.
        /// </summary>
        public static readonly Real Default = new(0d, MinValue: null, MaxValue: null, Options: null);
    }
}
