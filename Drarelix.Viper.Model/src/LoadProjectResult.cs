using Brirotra;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Model;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

/// <summary>
/// The result of loading a complete VIPER project from disk.
/// </summary>
public sealed partial record LoadProjectResult
{
    /// <summary>
    /// Sets every required property, in the order they are declared.
    /// </summary>
    [SetsRequiredMembers]
    public LoadProjectResult(ProjectDefinition projectDefinition, IImmutableDictionary<FileSystemPath, (Unit Unit, DateTime LastWriteTime)> projectUnits, IImmutableDictionary<FileSystemPath, string> unitFileLoadErrors, IImmutableDictionary<FileSystemPath, IImmutableList<CodeFragment>> projectCodeFragments, IImmutableDictionary<FileSystemPath, string> codeFileLoadErrors)
    {
        ProjectDefinition = projectDefinition;
        ProjectUnits = projectUnits;
        UnitFileLoadErrors = unitFileLoadErrors;
        ProjectCodeFragments = projectCodeFragments;
        CodeFileLoadErrors = codeFileLoadErrors;
    }

    /// <summary>
    /// The project definition.
    /// </summary>
    public required ProjectDefinition ProjectDefinition { get; init; }

    /// <summary>
    /// Contains the successfully loaded project units at their file system locations. Loading errors for
    /// each location can be found at the same location in <see cref="UnitFileLoadErrors"/>.
    /// </summary>
    public required IImmutableDictionary<FileSystemPath, (Unit Unit, DateTime LastWriteTime)> ProjectUnits { get; init; }

    /// <summary>
    /// Contains the file system locations of each project unit that failed to load, and the error message(s) they encountered.
    /// </summary>
    public required IImmutableDictionary<FileSystemPath, string> UnitFileLoadErrors { get; init; }

    /// <summary>
    /// Code fragments loaded per file; files that failed to load are listed in CodeFileLoadErrors
    /// instead.
    /// </summary>
    public required IImmutableDictionary<FileSystemPath, IImmutableList<CodeFragment>> ProjectCodeFragments { get; init; }

    /// <summary>
    /// Error text for each code file that could not be loaded, keyed by the same paths as
    /// ProjectCodeFragments.
    /// </summary>
    public required IImmutableDictionary<FileSystemPath, string> CodeFileLoadErrors { get; init; }
}
