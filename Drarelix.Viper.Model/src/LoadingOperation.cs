using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

/// <summary>
/// Provides information about synchronous operations performed while loading a project.
/// </summary>
public abstract partial record LoadingOperation
{
    /// <summary>
    /// The project loader is loading project contents from disk.
    /// </summary>
    public sealed partial record OpeningWorkspace : LoadingOperation
    {
        /// <summary>
        /// Absolute path to the workspace directory being opened.
        /// </summary>
        public required FileSystemPath WorkspaceDirectory { get; init; }
    }

    /// <summary>
    /// The project loader is compiling unit libraries.
    /// </summary>
    public sealed partial record LoadingUnitLibraries : LoadingOperation
    {
        /// <summary>
        /// Names of the built-in libaries that will be compiled first (in this order).
        /// </summary>
        public required IImmutableList<string> BuiltInLibraryNames { get; init; }

        /// <summary>
        /// Paths of project-specified libaries that will be compiled after the built-in libraries.
        /// </summary>
        public required IImmutableList<FileSystemPath> CustomLibraryPaths { get; init; }
    }
}
