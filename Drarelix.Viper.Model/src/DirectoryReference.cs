using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which references a directory on disk.
    /// </summary>
    public sealed record DirectoryReference() : ParameterValueContract(ParameterValueType.DirectoryReference)
    {
        /// <summary>
        /// The default contract for directory references.
        /// </summary>
        public static readonly DirectoryReference Default = new();
    }
}
