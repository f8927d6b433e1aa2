using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    /// <summary>
    /// Each file event passes its own number to the base record, 237 through 244 in declaration
    /// order.
    /// </summary>
    public sealed record OnProjectFileCreated(FileSystemPath ProjectFilePath) : Message(237);
    public sealed record OnProjectFileDeleted(FileSystemPath ProjectFilePath) : Message(238);
    public sealed record OnProjectFileModified(FileSystemPath ProjectFilePath) : Message(239);
    /// <summary>
    /// New path comes before old path, so positional construction and deconstruction must keep that
    /// order.
    /// </summary>
    public sealed record OnProjectFileRenamed(FileSystemPath NewFilePath, FileSystemPath OldFilePath) : Message(240);
    public sealed record OnUnitFileCreated(FileSystemPath UnitFilePath) : Message(241);
    public sealed record OnUnitFileDeleted(FileSystemPath UnitFilePath) : Message(242);
    public sealed record OnUnitFileModified(FileSystemPath UnitFilePath) : Message(243);
    public sealed partial record OnUnitFileRenamed(FileSystemPath NewUnitFilePath, FileSystemPath OldUnitFilePath, bool WasModified) : Message(244);
}
