/*
 * Declares the message records that report the outcome of loading a project unit, creating a
 * project, and saving a new unit or a project definition. Each is a sealed record nested in the
 * abstract Message, passing its own tag constant to the base constructor.
 */
using System;
using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record class Message
{
    public sealed record class OnLoadProjectUnitSucceeded(
        ProjectId ProjectId,
        FileSystemPath UnitFilePath,
        Unit Unit,
        DateTime LastModified) : Message(_OnLoadProjectUnitSucceededTag);

    public sealed record class OnNewProjectCreated(FileSystemPath ProjectFilePath) : Message(_OnNewProjectCreatedTag);

    /// <summary>
    /// Failure records pair the path being written with the exception that was raised.
    /// </summary>
    public sealed record class OnSaveNewUnitFailed(
        FileSystemPath FilePath,
        Exception Exception) : Message(_OnSaveNewUnitFailedTag);

    /// <summary>
    /// ProjectId is nullable here, unlike in the load outcome, so a saved unit need not belong to a
    /// project.
    /// </summary>
    public sealed record class OnSaveNewUnitSucceeded(
        ProjectId? ProjectId,
        Unit.Compound Unit,
        FileSystemPath FilePath,
        DateTime LastModified,
        bool Open) : Message(_OnSaveNewUnitSucceededTag);

    public sealed record class OnSaveProjectDefinitionFailed(
        FileSystemPath ProjectFilePath,
        Exception Exception) : Message(_OnSaveProjectDefinitionFailedTag);

    public sealed partial record class OpenLibraryUnit(
        FileSystemPath ProjectFilePath,
        UnitId UnitId) : Message(_OpenLibraryUnitTag);
}
