/*
 * Links one compound unit's node graph into generated code, keeping per-node errors, warnings and
 * notes along with scopes and values keyed by connection. BuildRecursive walks the nodes in passes
 * and hands each one to the builder for its node type. A node whose builder reports false is
 * retried on the next pass, and the walk stops once a pass builds nothing. Builders receive this
 * object and find the scope to write into through GetLinkedScope, which picks it from the node's
 * incoming connections. The Parent chain gives each unit its slash-separated NodePath.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Object;
using Drarelix.Viper.Parser;
using System.Text;

namespace Drarelix.Viper.Services.Build;

public class LinkedUnit
{
    public LinkedGraph Linker { get; }

    public Unit.Compound Unit { get; }

    public Dictionary<Node, Exception> Errors { get; }

    public Dictionary<Node, string> Warnings { get; }

    public Dictionary<Node, string> Notes { get; }

    public Node? Node { get; }
    public LinkedUnit? Parent { get; }
    public string NodePath { get; }

    public Dictionary<Node, Unit> GeneratedUnits { get; }

    public Dictionary<Node.Device, List<OutputParameter>> DeviceOutputConnectors { get; }
    public Dictionary<Node.Device, List<InputParameter>> DeviceInputConnectors { get; }

    public Dictionary<Connection, object> Values { get; }

    /// <summary>
    /// GetLinkedScope reads this map, and a connection missing from it counts as having no scope.
    /// </summary>
    public Dictionary<Connection, LinkedScope> Scopes { get; }

    public HashSet<Node.Unit> EternalRecursionDetection { get; }

    /// <summary>
    /// For deprecated support of no inputs mapped in TransactionalCompute.
    /// </summary>
    internal Node.Unit? FirstFoundInputNode { get; set; }

    internal int EnabledInputNodeCount { get; set; }

    public IPrunedContext Pruned { get; }

    public HashSet<NodeId> NodesWithTimeDomainSynchronization { get; }

    public LinkedUnit(LinkedGraph linker, Unit.Compound unit, LinkedUnit? parent, Node? node, HashSet<Node.Unit> eternalRecursionDetection, IPrunedContext pruned)
    {
        Linker = linker;
        Unit = unit;
        Parent = parent;
        Node = node;
        Pruned = pruned;

        // The caller's set is stored as is, not copied; CreateRootNode starts it empty.
        EternalRecursionDetection = eternalRecursionDetection;
        Scopes = [];
        Values = [];
        GeneratedUnits = [];

        Errors = [];
        Notes = [];
        Warnings = [];

        NodesWithTimeDomainSynchronization = [];
        DeviceOutputConnectors = [];
        DeviceInputConnectors = [];

        // Computed last, because it reads Node, Unit and Parent, which are set above.
        NodePath = GetNodePath(this);
    }

    public void AddDeviceOutputConnector(Node.Device node, OutputParameter parameter)
    {
        // The list is created on a node's first use, and a repeated parameter is appended again
        // rather than merged.
        if (!DeviceOutputConnectors.TryGetValue(node, out var parameters))
        {
            parameters = [];
            DeviceOutputConnectors.Add(node, parameters);
        }
        parameters.Add(parameter);
    }

    public void AddDeviceInputConnector(Node.Device node, InputParameter parameter)
    {
        if (!DeviceInputConnectors.TryGetValue(node, out var parameters))
        {
            parameters = [];
            DeviceInputConnectors.Add(node, parameters);
        }
        parameters.Add(parameter);
    }

    /// <summary>
    /// Walks up the Parent chain, prepending each segment: a unit with a node uses the node id, and
    /// the root without one uses its unit id in brackets. For root unit U with child node a and
    /// grandchild b, this yields [U]/a/b.
    /// </summary>
    private static string GetNodePath(LinkedUnit target)
    {
        StringBuilder sb = new();
        LinkedUnit? node = target;
        while (node != null)
        {
            if (sb.Length > 0)
            {
                sb.Insert(0, "/");
            }
            sb.Insert(0, node.Node == null ? $"[{node.Unit.Id.Id}]" : node.Node.Id.Id ?? "");

            node = node.Parent;
        }
        return sb.ToString();
    }

    public static LinkedUnit CreateRootNode(LinkedGraph linker, Unit.Compound unit)
    {
        var pruned = PrunedContext.CreateRoot(
            linker.UnitResolver,
            unit);

        // With no parent and no node, the root's NodePath is just its bracketed unit id.
        return new LinkedUnit(linker, unit, null, null, [], pruned);
    }

    public bool BuildRecursive()
    {
        // In the graph's own order: the node dictionary enumerates in the order of the ids' hash
        // codes, which differ from process to process, and the order of the sources' loops follows.
        Queue<Node> nodes = new(Unit.Nodes.IdsAndTypes.Select(x => Unit.Nodes.Nodes[x.Id]).Where(n => Linker.Options.NodeFilter(n)));
        // Holds nodes whose builder returned false, or that already carry an error, until the next
        // pass.
        Queue<Node> deferred = [];

        while (true)
        {
            // Records whether this pass built anything; a pass that builds nothing ends the loop,
            // so every further pass removes at least one node.
            bool nodeBuilt = false;
            while (nodes.Count > 0)
            {
                var node = nodes.Dequeue();

                // A replacement can be a different node, so the filter is checked again after it.
                node = ReplaceBuildNode(node);

                if (!Linker.Options.NodeFilter(node))
                {
                    continue;
                }

                // A node with a recorded error is not built again; it stays queued until a pass
                // builds nothing, then gets the ignored warning below.
                if (Errors.ContainsKey(node))
                {
                    deferred.Enqueue(node);
                    continue;
                }

                // Runs before building, so a node can gain an error here and still be built in
                // this pass.
                CheckInputsOnlyOneConnection(node);

                // Pruned nodes are only warned about unless PruneGraph is set, in which case they
                // are skipped and never built.
                if (Pruned.IsNodePruned(node.Id))
                {
                    Warnings.TryAdd(node, "Node pruned (ignored). Output is not used in any execution path");
                    if (Linker.Options.PruneGraph)
                    {
                        continue;
                    }
                }

                try
                {
                    var success = node switch
                    {
                        Node.ApiInput n => Nodes.BuildApiInputNode.Build(this, n),
                        Node.ApiOutput n => Nodes.BuildApiOutputNode.Build(this, n),
                        Node.Assert n => Nodes.BuildAssertNode.Build(this, n),
                        Node.DotNet n => Nodes.BuildDotNetNode.Build(this, n),
                        Node.Expression n => Nodes.BuildExpressionNode.Build(this, n),
                        Node.Kernel n => Nodes.BuildKernelNode.Build(this, n),
                        Node.LabelList n => Nodes.BuildLabelListNode.Build(this, n),
                        Node.Layer n => Nodes.BuildLayerNode.Build(this, n),
                        Node.ParameterInput n => Nodes.BuildParameterInputNode.Build(this, n),
                        Node.ParameterOutput n => Nodes.BuildParameterOutputNode.Build(this, n),
                        Node.Recurrent n => Nodes.BuildRecurrentNode.Build(this, n),
                        Node.Unit n => Nodes.BuildUnitNode.Build(this, n),
                        Node.Constant n => Nodes.BuildConstantNode.Build(this, n),
                        Node.Device n => Nodes.BuildDeviceNode.Build(this, n),
                        Node.ImageCollection n => Nodes.BuildImageCollectionNode.Build(n),
                        _ => throw new ArgumentException(),
                    };

                    if (success)
                    {
                        nodeBuilt = true;
                        CheckInputsUniqueTrackNames(node, Linker.UserNameDictionary);
                    }
                    else
                    {
                        deferred.Enqueue(node);
                    }
                }
                catch (Exception error)
                {
                    // A node that throws is neither built nor deferred, so it drops out of later
                    // passes, and its error makes the result false.
                    Errors.TryAdd(node, error);
                }
            }

            while (deferred.Count > 0)
            {
                nodes.Enqueue(deferred.Dequeue());
            }

            if (nodes.Count == 0)
            {
                // Once the queue is empty, the result is true only if no error was recorded in any
                // pass.
                return Errors.Any() == false;
            }
            if (!nodeBuilt)
            {
                break;
            }
        }

        // These nodes never built; TryAdd keeps any earlier warning, such as the pruning one.
        foreach (var node in nodes)
        {
            Warnings.TryAdd(node, "Node ignored. Unable to resolve all inputs to node");
        }

        return false;
    }

    private Node ReplaceBuildNode(Node node)
    {
        // Replacement functions are keyed by the node's identifier string, and a node without an
        // entry is built as is.
        string nodeType = node.ToIdentifier();
        if (!Linker.Options.NodeReplacementMap.ContainsKey(nodeType))
        {
            return node;
        }
        return Linker.Options.NodeReplacementMap[nodeType](node);
    }

    private void CheckInputsOnlyOneConnection(Node node)
    {
        // Groups incoming connections by target parameter, leaving out sources not found among
        // this unit's nodes; TryAdd keeps only the first message per node.
        foreach (var connection in GetConnectionsByTarget(node)
            .Where(x => Unit.Nodes.Nodes.TryGetValue(x.SourceNodeId, out var sourceNode) && sourceNode is not Node.ApiInput) // ApiInput node can have multiple connections if within an iterator
            .GroupBy(x => x.TargetConnectorId.ParameterId)
            .Where(x => x.Count() > 1))
        {
            Errors.TryAdd(node, new DrarelixException($"Input can only have one active connection ({connection.Key})"));
        }

        if (Unit.GetConnectionsByTarget(node).Any(x => x.TargetConnectorId.NodeId == x.SourceConnectorId.NodeId))
        {
            Errors.TryAdd(node, new DrarelixException("Input and output nodes can not be the same node."));
        }
    }

    private void CheckInputsUniqueTrackNames(Node node, Dictionary<Node, string> userNameDictionary)
    {
        // For the three track unit types, the first node with a given user name claims it. A later
        // node with the same name marks itself and every node already holding that name as
        // conflicts. Unnamed nodes and nodes already in the dictionary are passed over.
        if (node is Node.Unit unit &&
            unit.UnitId.Id is "MiveLia.Modules.DataTrack" or "MiveLia.Modules.LabelTrack" or "MiveLia.Modules.LiveVideoTrack" &&
            !userNameDictionary.ContainsKey(node))
        {
            var otherNodes = userNameDictionary
                .Where(kvp => kvp.Value == node.Info.UserName)
                .Select(kvp => kvp.Key)
                .ToList();

            if (node.Info.UserName != null && otherNodes.Count > 0)
            {
                Linker.TrackNameConflicts.Add(node);
                Linker.TrackNameConflicts.UnionWith(otherNodes);
            }
            else if (node.Info.UserName != null)
            {
                userNameDictionary.Add(node, node.Info.UserName);
            }
        }
    }

    public void SetParserTimestamps(Unit.Function unit, IExpressionParser parser, Object.Expressions.ITensor timestamps)
    {
        // SingleOrDefault throws if more than one socket is flagged as timestamps, and with none
        // the parser is left unchanged.
        var timestampsParameter = unit.Parameters.OfType<FunctionUnitParameter.InputSocket>().SingleOrDefault(x => x.IsTimestamps);
        if (timestampsParameter != null)
        {
            parser.SetValue(timestampsParameter.Info.Name, timestamps);
        }
    }

    public LinkedScope GetLinkedScope(Connection connection)
    {
        // Returns null when the connection has no registered scope, despite the declared type;
        // GetLinkedScopes drops those.
        Scopes.TryGetValue(connection, out var scope);
        return scope!;
    }

    public HashSet<LinkedScope> GetLinkedScopes(Node node)
    {
        return GetConnectionsByTarget(node)
            .Select(GetLinkedScope)
            .Where(c => c is not null)
            .Select(x => x!)
            .ToHashSet();
    }

    public LinkedScope GetLinkedScope(Node node)
    {
        var scopes = GetLinkedScopes(node);

        // With no incoming scope this falls back to the linker's scope; with several, the pick
        // follows the set's enumeration order.
        var scope = scopes.Count switch
        {
            0 => Linker.Scope,
            1 => scopes.Single(),
            _ => scopes.First(),
        };

        return scope;
    }

    public IEnumerable<Connection> GetConnectionsByTarget(Node node)
        => Unit.GetConnectionsByTarget(node, Linker.Options.NodeFilter);

    public IEnumerable<Connection> GetConnectionsBySource(Node node)
        => Unit.GetConnectionsBySource(node, Linker.Options.NodeFilter);
}
