using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which references a file on disk.
    /// </summary>
    public sealed record FileReference() : ParameterValueContract(ParameterValueType.FileReference)
    {
        /// <summary>
        /// The default contract for file references.
        /// </summary>
        public static readonly FileReference Default = new();
    }
}
