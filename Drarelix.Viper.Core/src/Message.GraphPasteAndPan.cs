/*
 * Declares sealed message records for graph paste, cut serialization outcomes, panning, opening a
 * node, removing an assert input, preprocessing and overriding connector visibility, each passing
 * its own tag to the base Message constructor.
 */
using System;
using System.Reactive;

namespace Drarelix.Viper.Core;

/// <summary>
/// Represents messages emitted when UI interactions occur.
/// </summary>
public abstract partial record Message
{
    public sealed record PasteGraphItems(string Xml, Model.Point Position) : Message(_PasteGraphItemsTag);

    /// <summary>
    /// The success record carries the Xml and the cut data. The failure record below carries the
    /// Exception instead. Both carry the DocumentId.
    /// </summary>
    public sealed record OnSerializeCutGraphDataSucceeded(Model.DocumentId DocumentId, string Xml, Model.GraphClipboardData CutData) : Message(_OnSerializeCutGraphDataSucceededTag);

    public sealed record OnSerializeCutGraphDataFailed(Model.DocumentId DocumentId, Exception Exception) : Message(_OnSerializeCutGraphDataFailedTag);

    /// <summary>
    /// DeltaX and DeltaY are doubles, so a pan can be fractional.
    /// </summary>
    public sealed record PanGraph(double DeltaX, double DeltaY) : Message(_PanGraphTag);

    public sealed record OpenGraphNode(Model.NodeId NodeId) : Message(_OpenGraphNodeTag);

    public sealed record RemoveInputFromAssertNode(Model.NodeId NodeId, Model.ParameterId ParameterId) : Message(_RemoveInputFromAssertNodeTag);

    public sealed record PreProcessData() : Message(_PreProcessDataTag);

    public sealed record OverrideSelectedNodesConnectorVisibility(bool IsVisible) : Message(_OverrideSelectedNodesConnectorVisibilityTag);
}
