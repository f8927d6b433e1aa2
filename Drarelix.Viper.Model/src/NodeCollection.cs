using System.Collections;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.Extensions;
namespace Drarelix.Viper.Model;

/// <summary>
/// This class represents a data structure that holds a collection of data nodes. Its purpose is to keep track of all
/// nodes in a flow model, and to provide a way to easily add, remove and find nodes.
/// </summary>
public record NodeCollection : IEnumerable<Node>
{
    /// <summary>
    /// Gets a new, empty instance of <see cref="NodeCollection"/>.
    /// </summary>
    public static readonly NodeCollection Empty = new(ImmutableArray<Node>.Empty);

    private const string IdPrefix = "node_";

    private readonly IImmutableList<(NodeId Id, NodeType Type)> _idsAndTypes;

    private readonly IImmutableDictionary<NodeId, Node> _nodes;

    private readonly EntityCollection<ParameterId, InputParameter> _inputParameters;

    private readonly EntityCollection<ParameterId, OutputParameter> _outputParameters;

    private readonly int _idGenerator;

    /// <summary>
    /// Gets the id and type of each node in this collection.
    /// </summary>
    public IImmutableList<(NodeId Id, NodeType Type)> IdsAndTypes
    {
        get => _idsAndTypes;
        private init => _idsAndTypes = value;
    }

    /// <summary>
    /// Gets the set of nodes in the flow model as an immutable dictionary.
    /// </summary>
    public IImmutableDictionary<NodeId, Node> Nodes
    {
        get => _nodes;
        private init => _nodes = value;
    }

    /// <summary>
    /// Gets the set of input parameters (<see cref="InputParameter" />) in this flow model.
    /// </summary>
    public EntityCollection<ParameterId, InputParameter> InputParameters
    {
        get => _inputParameters;
        private init => _inputParameters = value;
    }

    /// <summary>
    /// Gets the set of output parameters (<see cref="OutputParameter" />) in this flow model.
    /// </summary>
    public EntityCollection<ParameterId, OutputParameter> OutputParameters
    {
        get => _outputParameters;
        private init => _outputParameters = value;
    }

    private int IdGenerator
    {
        get => _idGenerator;
        init => _idGenerator = value;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="NodeCollection"/>, including the provided nodes in this collection.
    /// </summary>
    /// <param name="nodes">The nodes to initialize this collection with.</param>
    public NodeCollection(IReadOnlyCollection<Node> nodes)
    {
        _idsAndTypes = nodes.Select(n => (n.Id, n.Type)).ToImmutableArray();
        _nodes = nodes.ToImmutableDictionary(n => n.Id, n => n);
        // Seeds the next id from the highest "node_<n>" id present, so new ids never clash with
        // loaded ones. Ids like "node_7" give 8; ids without the prefix or with a non-integer
        // suffix count as 0. Example: ids "node_2", "node_10", "start" give 11. An empty input
        // starts at 0.
        _idGenerator = nodes.Any() ? nodes.Select(n => !n.Id.Id.StartsWith(IdPrefix) || !int.TryParse(n.Id.Id.Substring(IdPrefix.Length), out var i) ? 0 : i + 1).Max() : 0;
        // Each parameter is stored under the name of its owning node, so the parameter lists
        // follow the node names rather than the names held by the parameters themselves.
        _inputParameters = EntityCollection<ParameterId, InputParameter>.Empty.AddRange(nodes.OfType<Node.ParameterInput>().Select(n => (n.ExternalInput.Id, n.ExternalInput.WithName(n.Info.UserName))));
        _outputParameters = EntityCollection<ParameterId, OutputParameter>.Empty.AddRange(nodes.OfType<Node.ParameterOutput>().Select(n => (n.ExternalOutput.Id, n.ExternalOutput.WithName(n.Info.UserName))));
    }

    /// <summary>
    /// Gets the number of nodes in this <see cref="NodeCollection"/>.
    /// </summary>
    public int Count => Nodes.Count;

    /// <summary>
    /// Creates a new <see cref="Node"/> with a unique <see cref="NodeId"/> by calling <paramref name="createNode"/>
    /// with a unique <see cref="NodeId"/>. Adds the node to this collection.<br/>
    /// The <paramref name="createNode"/> function must return a node which Id is the provided <see cref="NodeId"/>.
    /// </summary>
    /// <param name="createNode">A function that returns a node for the provided <see cref="NodeId"/>.</param>
    /// <param name="node">The node that was created.</param>
    /// <returns>A new <see cref="NodeCollection"/> including the added node.</returns>
    public NodeCollection AddNew(Func<NodeId, Node> createNode, out Node node)
    {
        // Ids are only ever produced from the counter, which only grows, so ids from removed nodes
        // are not handed out again by this instance.
        var id = new NodeId($"{IdPrefix}{IdGenerator}");
        node = createNode(id);
        // The new node is stored under its own Id while the counter moves past the generated id,
        // so a node with any other id could collide with an existing key or a later generated id.
        if (node.Id != id)
        {
            throw new InvalidOperationException();
        }
        // Every field that depends on the node changes in one "with" expression, so the node map,
        // id list, counter and parameter lists always stay in step in the returned collection.
        NodeCollection returnValue = this with
        {
            IdsAndTypes = IdsAndTypes.Add((node.Id, node.Type)),
            Nodes = Nodes.Add(node.Id, node),
            IdGenerator = IdGenerator + 1,
            InputParameters = node is Node.ParameterInput parameterIn ? InputParameters.Add(parameterIn.ExternalInput.Id, parameterIn.ExternalInput.WithName(parameterIn.Info.UserName)) : InputParameters,
            OutputParameters = node is Node.ParameterOutput parameterOut ? OutputParameters.Add(parameterOut.ExternalOutput.Id, parameterOut.ExternalOutput.WithName(parameterOut.Info.UserName)) : OutputParameters
        };
        return returnValue;
    }

    /// <summary>
    /// Determines wether or not this <see cref="NodeCollection"/> contains a node by its <see cref="NodeId"/>.
    /// </summary>
    /// <param name="id">The id of the node to look for.</param>
    /// <returns>True if a node was found by this id, otherwise false.</returns>
    public bool ContainsId(NodeId id) => Nodes.ContainsKey(id);

    /// <summary>
    /// Finds a node by its Id and returns it.
    /// </summary>
    /// <typeparam name="T">The type of the node.</typeparam>
    /// <param name="id">The id of the node to find.</param>
    /// <returns>The node with the given unique id, or null if not found.</returns>
    public T? FindNode<T>(NodeId id) where T : Node => Nodes.TryGetValue(id, out var n) ? n as T : default;

    /// <summary>
    /// Finds a node by its Id and returns it.
    /// </summary>
    /// <param name="id">The id of the node to find.</param>
    /// <returns>True if the node was found, otherwise false.</returns>
    public bool TryGetNode(NodeId id, [MaybeNullWhen(false)] out Node node)
    {
        return Nodes.TryGetValue(id, out node);
    }

    /// <summary>
    /// Replaces a node with a new one with the same Id.
    /// </summary>
    /// <param name="node">The new node.</param>
    /// <returns>A new <see cref="NodeCollection"/> with the node updated, or the same instance if the node was not found.</returns>
    public NodeCollection SetNode(Node node)
    {
        return this.UpdateNode<Node>(node.Id, _ => node);
    }

    /// <summary>
    /// Updates a node.
    /// </summary>
    /// <param name="id">The id of the node to update.</param>
    /// <param name="update">The function responsible for updating the node.</param>
    /// <returns>The new <see cref="NodeCollection"/> with the item updated.</returns>
    public NodeCollection UpdateNode(NodeId id, Func<Node, Node> update)
    {
        return this.UpdateNode<Node>(id, update);
    }

    /// <summary>
    /// Updates a node.
    /// </summary>
    /// <param name="id">The id of the node to update.</param>
    /// <param name="update">The function responsible for updating the node.</param>
    /// <returns>The new <see cref="NodeCollection"/> with the item updated.</returns>
    public NodeCollection UpdateNode<T>(NodeId id, Func<T, T> update) where T : Node
    {
        // A missing id or a node that is not a T leaves the collection unchanged, and the same
        // instance is returned.
        if (!Nodes.TryGetValue(id, out var oldNode) || oldNode is not T castedNode)
        {
            return this;
        }
        T newNode = update(castedNode);
        // Changing the node type would leave IdsAndTypes stale and could leave or drop a parameter
        // entry, so the type must stay the same.
        if (castedNode.Type != newNode.Type)
        {
            throw new InvalidOperationException();
        }
        if (castedNode is Node.ParameterInput oldNodeIn && newNode is Node.ParameterInput newNodeIn)
        {
            // The parameter moved to a new id, so the old entry is removed before the new one is
            // added; Set alone would leave the old id behind.
            if (oldNodeIn.ExternalInput.Id != newNodeIn.ExternalInput.Id)
            {
                return this with { Nodes = Nodes.SetItem(newNode.Id, newNode), InputParameters = InputParameters.Remove(oldNodeIn.ExternalInput.Id).Add(newNodeIn.ExternalInput.Id, newNodeIn.ExternalInput.WithName(newNode.Info.UserName)) };
            }
            // Renaming the node has to reach the parameter, because parameter names are taken from
            // the node name.
            if (newNodeIn.ExternalInput != oldNodeIn.ExternalInput || newNode.Info.UserName != castedNode.Info.UserName)
            {
                return this with { Nodes = Nodes.SetItem(newNode.Id, newNode), InputParameters = InputParameters.Set(newNodeIn.ExternalInput.Id, newNodeIn.ExternalInput.WithName(newNode.Info.UserName)) };
            }
        }
        // Same bookkeeping as for input parameters, applied to the output list.
        if (castedNode is Node.ParameterOutput oldNodeOut && newNode is Node.ParameterOutput newNodeOut)
        {
            if (oldNodeOut.ExternalOutput.Id != newNodeOut.ExternalOutput.Id)
            {
                return this with { Nodes = Nodes.SetItem(newNode.Id, newNode), OutputParameters = OutputParameters.Remove(oldNodeOut.ExternalOutput.Id).Add(newNodeOut.ExternalOutput.Id, newNodeOut.ExternalOutput.WithName(newNode.Info.UserName)) };
            }
            if (newNodeOut.ExternalOutput != oldNodeOut.ExternalOutput || newNode.Info.UserName != castedNode.Info.UserName)
            {
                return this with { Nodes = Nodes.SetItem(newNode.Id, newNode), OutputParameters = OutputParameters.Set(newNodeOut.ExternalOutput.Id, newNodeOut.ExternalOutput.WithName(newNode.Info.UserName)) };
            }
        }

        // No parameter change is needed here, either because the node is not a parameter node or
        // because neither the parameter nor the node name changed.
        return this with { Nodes = Nodes.SetItem(newNode.Id, newNode) };
    }

    /// <summary>
    /// Removes a node.
    /// </summary>
    /// <param name="id">The id of the node to remove.</param>
    /// <returns>A new <see cref="NodeCollection"/> with the node removed, or the same instance if the node was not found.</returns>
    public NodeCollection RemoveNode(NodeId id)
    {
        // An unknown id is ignored and the same instance is returned, so removing twice is
        // harmless.
        if (!Nodes.TryGetValue(id, out var node))
        {
            return this;
        }
        NodeCollection returnValue = this with
        {
            IdsAndTypes = ImmutableList.Remove(IdsAndTypes, (id, node.Type)),
            Nodes = Nodes.Remove(id),
            InputParameters = node is Node.ParameterInput pIn ? InputParameters.Remove(pIn.ExternalInput.Id) : InputParameters,
            OutputParameters = node is Node.ParameterOutput pOut ? OutputParameters.Remove(pOut.ExternalOutput.Id) : OutputParameters
        };
        return returnValue;
    }

    /// <summary>
    /// Removes multiple nodes.
    /// </summary>
    /// <param name="ids">The collection of ids of the nodes to remove.</param>
    /// <returns>A new <see cref="NodeCollection"/> with all the nodes removed.</returns>
    public NodeCollection RemoveNodes(IEnumerable<NodeId> ids)
    {
        // Removal runs one id at a time, so duplicate or unknown ids fall through the no-op path
        // of RemoveNode.
        return ids.Aggregate(this, (nodes, id) => nodes.RemoveNode(id));
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"Count: {this.Nodes.Count}";
    }

    /// <inheritdoc />
    public IEnumerator<Node> GetEnumerator()
    {
        // Enumeration follows the dictionary's order, not the order in IdsAndTypes.
        return Nodes.Values.GetEnumerator();
    }

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

}
