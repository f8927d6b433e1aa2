using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model
{
    /// <summary>
    /// Represents the definition of a model project
    /// </summary>
    /// <param name="Id">The project identifier.</param>
    /// <param name="UseCmsis">If set to <c>true</c>, use CMSIS-NN.</param>
    /// <param name="CustomLibraryPaths">The absolute paths to libraries to include in the generated code.</param>
    /// <param name="BuiltInLibraryNames">The names of Brirotra libraries to include in the generated code.</param>
    /// <param name="CodeGenerationParams">The code generation params.</param>
    public record ProjectDefinition(ProjectId Id, bool UseCmsis, IImmutableList<FileSystemPath> CustomLibraryPaths, IImmutableList<string> BuiltInLibraryNames, IImmutableDictionary<UnitId, CodeGenerationParams> CodeGenerationParams);
}
