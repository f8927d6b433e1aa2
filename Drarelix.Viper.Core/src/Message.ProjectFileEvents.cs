/*
 * Message records for project and unit file events, each a sealed record nested in Message that
 * carries the affected paths and passes its own tag constant to the base constructor.
 */
using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed record OnProjectFileCreated(FileSystemPath ProjectFilePath) : Message(_OnProjectFileCreatedTag);
    public sealed record OnProjectFileDeleted(FileSystemPath ProjectFilePath) : Message(_OnProjectFileDeletedTag);
    public sealed record OnProjectFileModified(FileSystemPath ProjectFilePath) : Message(_OnProjectFileModifiedTag);
    /// <summary>
    /// The new path comes before the old one, so positional construction and deconstruction must
    /// keep that order.
    /// </summary>
    public sealed record OnProjectFileRenamed(FileSystemPath NewFilePath, FileSystemPath OldFilePath) : Message(_OnProjectFileRenamedTag);
    /// <summary>
    /// Unit file events mirror the project file ones, but name their path UnitFilePath.
    /// </summary>
    public sealed record OnUnitFileCreated(FileSystemPath UnitFilePath) : Message(_OnUnitFileCreatedTag);
    public sealed record OnUnitFileDeleted(FileSystemPath UnitFilePath) : Message(_OnUnitFileDeletedTag);
    public sealed record OnUnitFileModified(FileSystemPath UnitFilePath) : Message(_OnUnitFileModifiedTag);
    public sealed partial record OnUnitFileRenamed(FileSystemPath NewUnitFilePath, FileSystemPath OldUnitFilePath, bool WasModified) : Message(_OnUnitFileRenamedTag);
}
