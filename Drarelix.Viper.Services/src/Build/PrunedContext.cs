/*
 * Decides which nodes of a compound take part in a build by walking connections backwards from the
 * nodes whose results are needed, marking every node reached as kept. Fork gives each nested unit
 * node its own child context, created and pruned once, whose walk starts from the parameter
 * outputs the parent found in use on that node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model.Extensions;
using NodeId = Drarelix.Viper.Model.NodeId;
using ParameterId = Drarelix.Viper.Model.ParameterId;
using Compound = Drarelix.Viper.Model.Unit.Compound;
using Node = Drarelix.Viper.Model.Node;
using Unit = Drarelix.Viper.Model.Unit;
using UnitTag = Drarelix.Viper.Model.UnitTag;
using Connection = Drarelix.Viper.Model.Connection;

namespace Drarelix.Viper.Services.Build;

public class PrunedContext : IPrunedContext
{
    public static PrunedContext CreateRoot(IUnitResolver unitResolver, Compound compound)
    {
        var root = new PrunedContext(unitResolver, compound, null, null);
        root.PruneNodes();

        return root;
    }

    private readonly IUnitResolver _unitResolver;
    private readonly PrunedContext? _parent;
    private readonly NodeId? _parentNodeId;
    private readonly Compound _compound;
    /// <summary>
    /// Child contexts keyed by the node id in this compound they were forked for; Fork returns the
    /// cached one on later calls.
    /// </summary>
    private readonly Dictionary<NodeId, PrunedContext> _children;
    private readonly HashSet<NodeId> _nodes;
    /// <summary>
    /// For each source node, the ids of its output parameters that some kept node reads; a child
    /// context consults its parent's map for the node it was forked for.
    /// </summary>
    private readonly Dictionary<NodeId, HashSet<ParameterId>> _outputConnectors;

    private PrunedContext(IUnitResolver unitResolver, Compound compound, PrunedContext? parent, NodeId? parentNodeId)
    {
        _unitResolver = unitResolver;
        _compound = compound;
        _parent = parent;
        _parentNodeId = parentNodeId;
        _children = new();
        _nodes = new();
        _outputConnectors = new();
    }

    private void AddOutputConnector(NodeId nodeId, ParameterId parameterId)
    {
        if (!_outputConnectors.TryGetValue(nodeId, out var connectors))
        {
            connectors = new();
            _outputConnectors.Add(nodeId, connectors);
        }

        connectors.Add(parameterId);
    }

    /// <summary>
    /// Only enabled nodes seed the walk; source nodes reached through connections are kept whether
    /// enabled or not.
    /// </summary>
    private void PruneNodes()
    {
        var queue = new Queue<Node>();

        foreach (var node in _compound.Nodes)
        {
            if (!node.Info.IsEnabled) continue;

            switch (node)
            {
                case Node.Unit unitNode:
                    {
                        var unit = _unitResolver.TryGetUnit<Unit>(unitNode.UnitId);
                        // Units that cannot be resolved, or that carry neither tag, start no walk,
                        // though they can still be kept as a source of another node.
                        if (unit is not null && (unit.Info.Tags.OfType<UnitTag.Track>().Any() || unit.Info.Tags.OfType<UnitTag.DatasetGen>().Any()))
                        {
                            queue.Enqueue(node);
                        }
                        break;
                    }
                case Node.ParameterOutput parameterNodeOutput:
                    {
                        // A parameter output is a root only when the parent's walk found the
                        // matching external output of this compound's node in use; in the root
                        // context no parameter output is.
                        if (_parent is not null && _parentNodeId is not null && _parent._outputConnectors.TryGetValue(_parentNodeId.Value, out var outputConnectors) && outputConnectors.Contains(parameterNodeOutput.ExternalOutput.Id))
                        {
                            queue.Enqueue(node);
                        }
                        break;
                    }
                case Node.Assert:
                case Node.ApiOutput:
                case Node.LabelList:
                case Node.ImageCollection:
                    queue.Enqueue(node);
                    break;
            }
        }

        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            _nodes.Add(node.Id);

            var connections = _compound.GetConnectionsByTarget(node);
            foreach (var connection in connections)
            {
                var sourceNode = _compound.Nodes.FindNode<Node>(connection.SourceNodeId);
                if (sourceNode is null) continue;

                // Add returns false for a node already marked, so a source is queued at most once
                // from here, yet its connector is recorded for every connection.
                if (_nodes.Add(sourceNode.Id))
                {
                    queue.Enqueue(sourceNode);
                }

                AddOutputConnector(connection.SourceNodeId, connection.SourceParameterId);
            }
        }
    }

    public bool IsNodePruned(NodeId node) => !_nodes.Contains(node);

    public IPrunedContext Fork(NodeId node, Compound compound)
    {
        if (_children.TryGetValue(node, out var res))
        {
            return res;
        }

        // Checked after the cache lookup, so a null compound only throws when no child exists yet
        // for the node.
        if (compound is null)
        {
            throw new Exception();
        }

        res = new PrunedContext(_unitResolver, compound, this, node);
        _children.Add(node, res);
        res.PruneNodes();

        return res;
    }
}
