using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a simple integer.
    /// </summary>
    public sealed record Integer(int DefaultValue, int? MinValue, int? MaxValue, ValueOptions<int>? Options) :
        ParameterValueContract(ParameterValueType.Integer)
    {
        /// <summary>
        /// The default contract for integer values.
        /// </summary>
        public static readonly Integer Default = new(0, MinValue: null, MaxValue: null, Options: null);
    }
}
