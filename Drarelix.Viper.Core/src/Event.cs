/*
 * Defines event messages as sealed records nested in the abstract Event record, each carrying the
 * values one request or notification needs; as records, they compare by value.
 */
namespace Drarelix.Viper.Core;

using System.Collections.Immutable;
using Brirotra;
using Drarelix.Viper.Model;

public abstract record Event
{
    public sealed record ShowErrorDialogRequested(string ErrorMessage) : Event;
    public sealed record WriteToOutputWindowRequested(string Message, bool IsError) : Event;
    public sealed record OpenDocumentRequested(FileSystemPath FilePath, string ExtensionOverride) : Event;
    public sealed record RefreshDirectoryRequested(FileSystemPath DirectoryPath) : Event;
    /// <summary>
    /// Record equality compares NodeFilter by reference, not by the node ids it contains.
    /// </summary>
    public sealed record GraphLayoutRequested(DocumentId DocumentId, IImmutableSet<NodeId> NodeFilter) : Event;
    public sealed record GraphClipboardDataAvailable(DocumentId DocumentId, string Xml) : Event;
    public sealed record ShowReloadModifiedUnitFileDialogRequested(ProjectId ProjectId, DocumentId DocumentId, FileSystemPath UnitFilePath) : Event;
}
