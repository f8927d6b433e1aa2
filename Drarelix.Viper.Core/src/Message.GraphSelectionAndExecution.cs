using Drarelix.Viper.Model;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core;

public abstract partial record class Message
{
    /// <summary>
    /// Deletes the selected nodes and connections on the graph.
    /// </summary>
    public sealed record class DeleteSelectedGraphElements(
    ) : Message(_DeleteSelectedGraphElementsTag);

    /// <summary>
    /// Deselects all nodes and connections on the graph.
    /// </summary>
    public sealed record class DeselectAllGraphElements(
    ) : Message(_DeselectAllGraphElementsTag);

    /// <summary>
    /// Deselects the specified nodes and connections on the graph.
    /// </summary>
    public sealed record class DeselectGraphElements(IImmutableSet<NodeId> NodeIds, IImmutableSet<ConnectionId> ConnectionIds) : Message(_DeselectGraphElementsTag);

    /// <summary>
    /// Triggers Machine Lab Studio execution of the graph
    /// </summary>
    public sealed record class ExecuteGraph(
    ) : Message(_ExecuteGraphTag);

    /// <summary>
    /// Triggers Machine Lab Studio remote execution of the graph
    /// </summary>
    public sealed record class ExecuteGraphRemote(
    ) : Message(_ExecuteGraphRemoteTag);

    /// <summary>
    /// Executes the selected command from the node's context menu
    /// </summary>
    public sealed record class ExecuteNodeContextMenuCommand(NodeId NodeId, UiCommand Command) : Message(_ExecuteNodeContextMenuCommandTag);

    /// <summary>
    /// Focuses the selected node in the graph
    /// </summary>
    public sealed record class FocusNode(NodeId NodeId) : Message(_FocusNodeTag);

    /// <summary>
    /// Triggers Machine Lab Studio export the source code of the graph
    /// </summary>
    public sealed record class GenerateSourceCode(
    ) : Message(_GenerateSourceCodeTag);

    /// <summary>
    /// Inspect Graph code
    /// </summary>
    public sealed record class InspectGraphCode(
    ) : Message(_InspectGraphCodeTag);

    /// <summary>
    /// Triggers automatic graph layout
    /// </summary>
    public sealed record class LayoutGraph(
    ) : Message(_LayoutGraphTag);

    /// <summary>
    /// Loads an HDF5 file into the graph at the given position
    /// </summary>
    public sealed record class LoadH5FileToGraph(
        string FilePath,
        double X,
        double Y
    ) : Message(_LoadH5FileToGraphTag);
}
