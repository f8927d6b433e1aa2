/*
 * Defines sealed message records for constant nodes, graph zoom and document tabs, nested in the
 * abstract Message record; each hands its own tag constant to the base constructor, so a message
 * carries only its fields plus that tag.
 */
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core {
  
  public abstract partial record Message {
    public sealed partial record SetShowConnectionValues : Message;
    /// <summary>
    /// Each message passes its own fixed tag to the base record; tags here run 148 to 155
    /// without repeats.
    /// </summary>
    public sealed record UnwrapNode(NodeId NodeId) : Message(_UnwrapNodeTag);
    public sealed record UpdateConstantNodeType(NodeId NodeId, ParameterValueType NewType) : Message(_UpdateConstantNodeTypeTag);
    /// <summary>
    /// Value is typed object? and may be null; nothing here checks it against the node's
    /// ParameterValueType.
    /// </summary>
    public sealed record UpdateConstantNodeValue(NodeId NodeId, object? Value) : Message(_UpdateConstantNodeValueTag);
    public sealed record ZoomGraphAroundPoint(double X, double Y, double Delta) : Message(_ZoomGraphAroundPointTag);
    public sealed record CloseDocument(DocumentId DocumentId) : Message(_CloseDocumentTag);
    /// <summary>
    /// DocumentId is nullable here, unlike CloseDocument, so this message can carry null.
    /// </summary>
    public sealed record SetActiveDocumentId(DocumentId? DocumentId) : Message(_SetActiveDocumentIdTag);
    public sealed record SetViperSessionDocumentIsPreviewTab(Drarelix.Viper.Model.DocumentId DocumentId, bool IsPreviewTab) : Message(_SetViperSessionDocumentIsPreviewTabTag);
    public sealed partial record WriteToOutputWindow(string Message, bool IsError) : Message(_WriteToOutputWindowTag);
  }
}
