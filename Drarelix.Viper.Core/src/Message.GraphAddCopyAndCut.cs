/*
 * Declares graph-editing message variants as sealed records nested in Message, each holding only
 * the data it needs and passing its own tag to the base constructor.
 */
using Drarelix.Viper.Model;
namespace Drarelix.Viper.Core;
public abstract partial record Message
{
    public sealed record AddInputNodeValueContractOneOfOption(NodeId NodeId) : Message(_AddInputNodeValueContractOneOfOptionTag);
    public sealed record AddInputToAssertNode(NodeId NodeId) : Message(_AddInputToAssertNodeTag);
    public sealed record AddInputToExpressionNode(NodeId NodeId) : Message(_AddInputToExpressionNodeTag);
    /// <summary>
    /// Carries a template and an X, Y position instead of an existing node id.
    /// </summary>
    public sealed record AddLibraryNodeToGraph(NodeTemplate Template, double X, double Y) : Message(_AddLibraryNodeToGraphTag);
    /// <summary>
    /// Unlike AddLibraryNodeToGraph, it also names a DocumentId.
    /// </summary>
    public sealed record AddNodeCollectionToGraph(DocumentId DocumentId, NodeTemplate.Collection TemplateCollection, double X, double Y) : Message(_AddNodeCollectionToGraphTag);
    public sealed record AddTestToAssertNode(NodeId NodeId) : Message(_AddTestToAssertNodeTag);
    public sealed record ClearConnectorValueOverride(ConnectorId ConnectorId) : Message(_ClearConnectorValueOverrideTag);
    /// <summary>
    /// Has no fields, so all instances compare equal under record value equality.
    /// </summary>
    public sealed record CopySelectedGraphItems() : Message(_CopySelectedGraphItemsTag);
    public sealed partial record CutSelectedGraphItems() : Message(_CutSelectedGraphItemsTag);
}
