/*
 * Message records, each handing its own tag constant to the Message base constructor; two
 * Succeeded/Failed pairs report outcomes, and most records name their target document by
 * DocumentId.
 */
using System;
using System.Collections.Immutable;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    /// <summary>
    /// Carries a relative offset, not target positions.
    /// </summary>
    public sealed record MoveSelectedGraphNodes(double DeltaX, double DeltaY) : Message(_MoveSelectedGraphNodesTag);

    public sealed record NavigateToNodePath(LinkedNodePath LinkedNodePath) : Message(_NavigateToNodePathTag);

    public sealed record OnDeserializePastedGraphDataSucceeded
        (DocumentId DocumentId, GraphClipboardData GraphClipboardData, Point Position) : Message(_OnDeserializePastedGraphDataSucceededTag);

    /// <summary>
    /// Keeps the DocumentId beside the exception, unlike the load failure.
    /// </summary>
    public sealed record OnDeserializePastedGraphDataFailed
        (DocumentId DocumentId, Exception Exception) : Message(_OnDeserializePastedGraphDataFailedTag);

    /// <summary>
    /// Maps each node id to its new position.
    /// </summary>
    public sealed record OnGraphLayoutCompleted(DocumentId DocumentId, IImmutableDictionary<NodeId, Point> NewPositions) : Message(_OnGraphLayoutCompletedTag);

    public sealed partial record OnLoadH5FileSucceeded(DocumentId DocumentId, NodeTemplate.Collection TemplateCollection, double X, double Y) : Message(_OnLoadH5FileSucceededTag);

    /// <summary>
    /// Carries only the exception, with no DocumentId.
    /// </summary>
    public sealed record OnLoadH5FileFailed(Exception Exception) : Message(_OnLoadH5FileFailedTag);
}
