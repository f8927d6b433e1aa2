using Drarelix.Viper.Model;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core;

public abstract partial record class Message
{
    /// <summary>
    /// Deletes the selected nodes and connections on the graph.
    /// </summary>
    public sealed record class DeleteSelectedGraphElements(
    ) : Message(62);

    /// <summary>
    /// Deselects all nodes and connections on the graph.
    /// </summary>
    public sealed record class DeselectAllGraphElements(
    ) : Message(63);

    /// <summary>
    /// Deselects the specified nodes and connections on the graph.
    /// </summary>
    public sealed record class DeselectGraphElements(IImmutableSet<NodeId> NodeIds, IImmutableSet<ConnectionId> ConnectionIds) : Message(64);

    /// <summary>
    /// Triggers Machine Lab Studio execution of the graph
    /// </summary>
    public sealed record class ExecuteGraph(
    ) : Message(65);

    /// <summary>
    /// Triggers Machine Lab Studio remote execution of the graph
    /// </summary>
    public sealed record class ExecuteGraphRemote(
    ) : Message(66);

    /// <summary>
    /// Executes the selected command from the node's context menu
    /// </summary>
    public sealed record class ExecuteNodeContextMenuCommand(NodeId NodeId, UiCommand Command) : Message(67);

    /// <summary>
    /// Focuses the selected node in the graph
    /// </summary>
    public sealed record class FocusNode(NodeId NodeId) : Message(68);

    /// <summary>
    /// Triggers Machine Lab Studio export the source code of the graph
    /// </summary>
    public sealed record class GenerateSourceCode(
    ) : Message(69);

    /// <summary>
    /// Inspect Graph code
    /// </summary>
    public sealed record class InspectGraphCode(
    ) : Message(70);

    /// <summary>
    /// Triggers automatic graph layout
    /// </summary>
    public sealed record class LayoutGraph(
    ) : Message(71);

    /// <summary>
    /// Loads an HDF5 file into the graph at the given position
    /// </summary>
    public sealed record class LoadH5FileToGraph(
        string FilePath,
        double X,
        double Y
    ) : Message(72);
}
