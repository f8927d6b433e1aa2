using System;

using Brirotra;

using Drarelix.Viper.Model;


namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    /// <summary>
    /// Instructs the project component to save the specified compound unit instance to the specified file.
    /// </summary>
    /// <param name="ProjectId">Identifies the project component that is assumed to instantiate the unit.</param>
    /// <param name="Unit">Specifies the new compound unit.</param>
    /// <param name="FilePath">Specifies the file path on disk to store the new compound unit configuration.</param>
    public sealed record UnitUiSaveNewUnitFile(ProjectId ProjectId, Unit.Compound Unit, FileSystemPath FilePath) : Message(_UnitUiSaveNewUnitFileTag);


    /// <summary>
    /// Describes user decisions to set the value of a named parameter of a graph node contained in the compound unit
    /// layout.
    /// </summary>
    public sealed record UnitUiSetOptionValue(ProjectId ProjectId,
                                              UnitId OwnerUnitId,
                                              NodeId NodeId,
                                              ParameterId ParameterId,
                                              object Value) : Message(_UnitUiSetOptionValueTag);


    /// <summary>
    /// Instructs the project component to replace the specified compound unit instance with the specified
    /// compound unit instance.
    /// </summary>
    /// <param name="ProjectId">Identifies the project component that currently instantiates the unit.</param>
    /// <param name="Unit">Specifies the new compound unit including its configured nested units.</param>
    public sealed record UnitUiUpdateCompoundUnit(ProjectId ProjectId, Unit.Compound Unit) : Message(_UnitUiUpdateCompoundUnitTag);


    /// <summary>
    /// Notifies subscribers that a directory on disk was deleted.
    /// </summary>
    /// <param name="DirectoryPath">Specifies the full directory path to the directory that was deleted.</param>
    public sealed record OnDirectoryDeleted(FileSystemPath DirectoryPath) : Message(_OnDirectoryDeletedTag);


    /// <summary>
    /// Notifies subscribers that a directory was renamed.
    /// </summary>
    /// <param name="NewDirectoryPath">Specifies the full directory path to the new directory name.</param>
    /// <param name="OldDirectoryPath">Specifies the full directory path to the old directory name.</param>
    public sealed record OnDirectoryRenamed(FileSystemPath NewDirectoryPath, FileSystemPath OldDirectoryPath) : Message(_OnDirectoryRenamedTag);


    /// <summary>
    /// Notifies subscribers that a load project definition model failure has occurred.
    /// </summary>
    /// <param name="ProjectId">Identifies the project instance to whose file content the specified exception refers.</param>
    /// <param name="Exception">Describes an exception that occurred while loading or parsing the project definition content.</param>
    public sealed record OnLoadProjectDefinitionFailed(ProjectId ProjectId, Exception Exception) : Message(_OnLoadProjectDefinitionFailedTag);


    /// <summary>
    /// Notifies subscribers that the project definition model could be parsed from file content.
    /// </summary>
    /// <param name="ProjectId">Identifies the project instance to whose file content the specified model refers.</param>
    /// <param name="ProjectDefinition">Specifies the parsed content of the project file(s).</param>
    public sealed partial record OnLoadProjectDefinitionSucceeded(ProjectId ProjectId, ProjectDefinition ProjectDefinition) : Message(_OnLoadProjectDefinitionSucceededTag);
}
