using Drarelix.Viper.Model;
namespace Drarelix.Viper.Core;
public abstract partial record Message
{
    /// <summary>
    /// Each message passes its own integer to the base record; here they run consecutively from 53
    /// to 61.
    /// </summary>
    public sealed record AddInputNodeValueContractOneOfOption(NodeId NodeId) : Message(53);
    public sealed record AddInputToAssertNode(NodeId NodeId) : Message(54);
    public sealed record AddInputToExpressionNode(NodeId NodeId) : Message(55);
    /// <summary>
    /// X and Y give the graph position where the node is placed.
    /// </summary>
    public sealed record AddLibraryNodeToGraph(NodeTemplate Template, double X, double Y) : Message(56);
    public sealed record AddNodeCollectionToGraph(DocumentId DocumentId, NodeTemplate.Collection TemplateCollection, double X, double Y) : Message(57);
    public sealed record AddTestToAssertNode(NodeId NodeId) : Message(58);
    public sealed record ClearConnectorValueOverride(ConnectorId ConnectorId) : Message(59);
    /// <summary>
    /// Carries no data; it acts on the current selection.
    /// </summary>
    public sealed record CopySelectedGraphItems() : Message(60);
    public sealed partial record CutSelectedGraphItems() : Message(61);
}
