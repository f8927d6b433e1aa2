using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// Unknown value type information.
    /// </summary>
    public sealed record Unknown() : ParameterValueContract(ParameterValueType.Unknown);
}
