using System;
using System.Reactive;

namespace Drarelix.Viper.Core;

/// <summary>
/// Represents messages emitted when UI interactions occur.
/// </summary>
public abstract partial record Message
{
    public sealed record PasteGraphItems(string Xml, Model.Point Position) : Message(91);

    /// <summary>
    /// Both the success and failure outcomes carry the DocumentId, so either result can be tied to
    /// its document.
    /// </summary>
    public sealed record OnSerializeCutGraphDataSucceeded(Model.DocumentId DocumentId, string Xml, Model.GraphClipboardData CutData) : Message(87);

    public sealed record OnSerializeCutGraphDataFailed(Model.DocumentId DocumentId, Exception Exception) : Message(86);

    public sealed record PanGraph(double DeltaX, double DeltaY) : Message(90);

    public sealed record OpenGraphNode(Model.NodeId NodeId) : Message(88);

    public sealed record RemoveInputFromAssertNode(Model.NodeId NodeId, Model.ParameterId ParameterId) : Message(93);

    /// <summary>
    /// Carries no payload of its own.
    /// </summary>
    public sealed record PreProcessData() : Message(92);

    public sealed record OverrideSelectedNodesConnectorVisibility(bool IsVisible) : Message(89);
}
