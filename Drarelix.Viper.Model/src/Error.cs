/*
 * Defines a closed set of error values, each a nested sealed record holding the inputs that failed
 * and the exception caught.
 */
using System;
using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

public abstract record Error
{
    /// <summary>
    /// Private, so only records nested here can derive from Error.
    /// </summary>
    private Error()
    {
    }

    public sealed record FailedLoadingWorkspaceDirectoryEntries(FileSystemPath WorkspaceDirectory, Exception Exception) : Error;

    public sealed record FailedLoadingUnitLibraries(IImmutableList<string> BuiltInLibraryNames, IImmutableList<FileSystemPath> CustomLibraryPaths, Exception Exception) : Error;
}
