using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core {
  
  public abstract partial record Message {
    public sealed partial record SetShowConnectionValues : Message;
    /// <summary>
    /// Each message passes its own fixed tag to the base record; tags here run 148 to 155
    /// without repeats.
    /// </summary>
    public sealed record UnwrapNode(NodeId NodeId) : Message(148);
    public sealed record UpdateConstantNodeType(NodeId NodeId, ParameterValueType NewType) : Message(149);
    public sealed record UpdateConstantNodeValue(NodeId NodeId, object? Value) : Message(150);
    public sealed record ZoomGraphAroundPoint(double X, double Y, double Delta) : Message(151);
    public sealed record CloseDocument(DocumentId DocumentId) : Message(152);
    /// <summary>
    /// DocumentId is nullable, so this message may carry no document.
    /// </summary>
    public sealed record SetActiveDocumentId(DocumentId? DocumentId) : Message(153);
    public sealed record SetViperSessionDocumentIsPreviewTab(Drarelix.Viper.Model.DocumentId DocumentId, bool IsPreviewTab) : Message(154);
    public sealed partial record WriteToOutputWindow(string Message, bool IsError) : Message(155);
  }
}
