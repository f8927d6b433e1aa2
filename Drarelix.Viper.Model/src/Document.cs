using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

/// <summary>
/// An open document tab, one nested record per kind; the name of each nested type is the Type of
/// its DocumentId.
/// </summary>
public abstract record Document(DocumentId Id)
{
    public sealed record Project(DocumentId Id, ProjectId ProjectId) : Document(Id);

    public sealed record CompoundUnit(DocumentId Id, ProjectId ProjectId, UnitId UnitId) : Document(Id) { public CompoundUnitDocumentState DeletedState { get; init; } }

    public sealed record ViperImageCollection(DocumentId Id, ProjectId ProjectId, Node.ImageCollection Node, IImmutableList<string> PredefinedLabels) : Document(Id) { public IImmutableList<Brirotra.FileSystemPath> SessionFiles { get; init; } }

    /// <summary>
    /// A preview tab is reused by the next session opened; a pinned one is kept.
    /// </summary>
    public sealed record ViperSession(DocumentId Id, string Title, bool IsPreviewTab, ViperSessionInfo SessionInfo) : Document(Id);
}
