/*
 * Extension methods that edit and query a compound unit's graph of nodes and connections. Every
 * editing method returns a unit built with a `with` expression and does not assign to the one it
 * was given, so callers must keep the returned value. All node factories go through AddNode, which
 * takes a fresh id from the node collection. Connection edits remove connections and add new ones,
 * so rewired connections get new ids. The reachability queries sweep the connection list
 * repeatedly over enabled nodes. UnwrapNode uses RemoveNode, AddConnection and
 * SetConnectorValueOverride together to inline an inner compound unit into this one.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Object;

namespace Drarelix.Viper.Model.Extensions;

/// <summary>
/// Static helpers for Unit.Compound. Edits are chained by passing each returned unit to the next
/// call, as UnwrapNode does.
/// </summary>
public static class CompoundUnitExtensions
{
    // --- Add nodes ---
    
    public static Unit.Compound AddNode<T>(this Unit.Compound unit, Func<NodeId, NodeInfo, T> create, out NodeId nodeId, Func<T, T>? setup = null) where T : Node
    {
        // Create the node.
        setup ??= n => n;
        // AddNew supplies the new id to the factory. The optional setup callback runs on the built
        // node before it is stored, so its result is what ends up in the collection. The info
        // given to create carries this unit's id.
        NodeCollection nodes = unit.Nodes.AddNew(id => setup(create(id, new NodeInfo(null, true, unit.Id, default))), out Node node);
        // The id is read from the stored node, so it is the id AddNew chose and not one picked by
        // the caller.
        nodeId = node.Id;

        // Only Nodes changes here; connections and the other members of the original unit are
        // carried over as they are.
        var newUnit = unit with { Nodes = nodes };
        return newUnit;
    }

    public static Unit.Compound AddApiInputNode(this Unit.Compound unit, string sourceParameterName, string description, Shape shape, ImValueType valueType, double frequency, out NodeId nodeId, Func<Node.ApiInput, Node.ApiInput>? setup = null)
    {
        // Thin wrapper over AddNode. The same shape repeats below for every node kind, each fixing
        // that kind's constructor arguments.
        return unit.AddNode((id, info) => new Node.ApiInput(id, info, sourceParameterName, description, shape, valueType, frequency), out nodeId, setup);
    }

    public static Unit.Compound AddApiOutputNode(this Unit.Compound unit, string sourceParameterName, string description, out NodeId nodeId, Func<Node.ApiOutput, Node.ApiOutput>? setup = null)
    {
        return unit.AddNode((id, info) => new Node.ApiOutput(id, info, sourceParameterName, description), out nodeId, setup);
    }

    public static Unit.Compound AddExpressionNode(this Unit.Compound unit, ParameterValueType outputValueType, string expressionText, out NodeId nodeId, Func<Node.Expression, Node.Expression>? setup = null)
    {
        // An expression node starts with no inputs and exactly one output, created with the value
        // type the caller gives and the id text "output".
        return unit.AddNode((id, info) => new Node.Expression(id, info, EntityCollection<ParameterId, InputParameter>.Empty, OutputParameter.Create(outputValueType, "output", "Output", "Return value"), expressionText), out nodeId, setup);
    }

    public static Unit.Compound AddAssertNode(this Unit.Compound unit, out NodeId nodeId, Func<Node.Assert, Node.Assert>? setup = null)
    {
        // An assert node starts with empty input and test collections. The setup callback is where
        // a caller would fill them.
        return unit.AddNode((id, info) => new Node.Assert(id, info, EntityCollection<ParameterId, InputParameter>.Empty, EntityCollection<int, AssertTest>.Empty), out nodeId, setup);        
    }

    public static Unit.Compound AddKernelNode(this Unit.Compound unit, string resourceName, string externalParameterName, out NodeId nodeId, Func<Node.Kernel, Node.Kernel>? setup = null)
    {
        return unit.AddNode((id, info) => new Node.Kernel(id, info, resourceName, externalParameterName), out nodeId, setup);        
    }

    public static Unit.Compound AddUnitNode(this Unit.Compound unit, UnitId unitId, out NodeId nodeId, Func<Node.Unit, Node.Unit>? setup = null)
    {
        // The node only references unitId. UnwrapNode later resolves that id through the project
        // or the link results. Overrides start empty.
        return unit.AddNode((id, info) => new Node.Unit(id, info, unitId, EntityCollection<ParameterId, object>.Empty), out nodeId, setup);        
    }

    public static Unit.Compound AddDotNetNode(this Unit.Compound unit, string assemblyName, string className, string methodName, out NodeId nodeId, Func<Node.DotNet, Node.DotNet>? setup = null)
    {
        // A .NET node starts with no inputs, outputs or overrides. The argument after the method
        // name is null.
        return unit.AddNode((id, info) => new Node.DotNet(id, info, assemblyName, className, methodName, null, EntityCollection<ParameterId, InputParameter>.Empty, EntityCollection<ParameterId, OutputParameter>.Empty, EntityCollection<ParameterId, object>.Empty), out nodeId, setup);
    }

    public static Unit.Compound AddParameterInputNode(this Unit.Compound unit, InputParameter inputParameter, string kerasJsonBinding, out NodeId nodeId, Func<Node.ParameterInput, Node.ParameterInput>? setup = null)
    {
        return unit.AddNode((id, info) => new Node.ParameterInput(id, info, inputParameter, kerasJsonBinding), out nodeId, setup);
    }

    public static Unit.Compound AddParameterOutputNode(this Unit.Compound unit, OutputParameter outputParameter, out NodeId nodeId, Func<Node.ParameterOutput, Node.ParameterOutput>? setup = null)
    {
        return unit.AddNode((id, info) => new Node.ParameterOutput(id, info, outputParameter), out nodeId, setup);
    }

    public static Unit.Compound AddLabelListNode(this Unit.Compound unit, out NodeId nodeId, double width, double height, Func<Node.LabelList, Node.LabelList>? setup = null)
    {
        // The label list starts empty and is passed through its immutable-list interface type.
        return unit.AddNode((id, info) => new Node.LabelList(id, info, width, height, (IImmutableList<string>)ImmutableArray<string>.Empty), out nodeId, setup);        
    }

    // --- Connections ---
    
    public static Unit.Compound AddConnection(this Unit.Compound unit, NodeId sourceNodeId, ParameterId sourceParameterId, NodeId targetNodeId, ParameterId targetParameterId)
    {
        // A connector is the pair of a node id and one of that node's parameter ids. A connection
        // joins one source connector to one target connector.
        ConnectorId sourceConnectorId = new ConnectorId(sourceNodeId, sourceParameterId);
        ConnectorId targetConnectorId = new ConnectorId(targetNodeId, targetParameterId);
        
        // AddConnection checks nothing against the nodes. Use ValidateConnection first when the
        // endpoints must exist and their types must agree. The new connection id is discarded.
        var newUnit = unit with { Connections = unit.Connections.AddNew(id => new Connection(id, sourceConnectorId, targetConnectorId), out _) };
        return newUnit;
    }

    public static Unit.Compound ReplaceConnectionSources(this Unit.Compound unit, NodeId fromSourceNodeId, ParameterId fromSourceParameterId, NodeId toSourceNodeId, ParameterId toSourceParameterId)
    {
        ConnectorId fromSourceConnectorId = new ConnectorId(fromSourceNodeId, fromSourceParameterId);
        ConnectorId toSourceConnectorId = new ConnectorId(toSourceNodeId, toSourceParameterId);
        
        // The matches come from the original unit's connections. For each match the fold removes
        // it and adds a copy with the new source and the same target. Example: A.out→B.in and
        // A.out→C.in, with A.out replaced by D.x, become D.x→B.in and D.x→C.in, both under new
        // ids.
        var newUnit = unit with
        {
            Connections = unit.Connections.Where(c => c.SourceConnectorId == fromSourceConnectorId)
                .Aggregate(unit.Connections, (acc, c) => acc.RemoveConnection(c.Id).AddNew(id => new Connection(id, toSourceConnectorId, c.TargetConnectorId), out _))
        };
        return newUnit;
    }
    
    public static Unit.Compound ReplaceConnectionTargets(this Unit.Compound unit, NodeId fromTargetNodeId, ParameterId fromTargetParameterId, NodeId toTargetNodeId, ParameterId toTargetParameterId)
    {
        ConnectorId fromTargetConnectorId = new ConnectorId(fromTargetNodeId, fromTargetParameterId);
        ConnectorId toTargetConnectorId = new ConnectorId(toTargetNodeId, toTargetParameterId);
        
        // This mirrors ReplaceConnectionSources: matches on the target connector and keeps each
        // connection's source.
        var newUnit = unit with
        {
            Connections = unit.Connections.Where(c => c.TargetConnectorId == fromTargetConnectorId)
                .Aggregate(unit.Connections, (acc, c) => acc.RemoveConnection(c.Id).AddNew(id => new Connection(id, c.SourceConnectorId, toTargetConnectorId), out _))
        };
        return newUnit;
    }

    public static Unit.Compound RemoveNode(this Unit.Compound unit, NodeId nodeId)
    {
        // Both the node and every connection that has it at either end are removed, so no
        // connection is left pointing at the removed id.
        var newUnit = unit with
        {
            Nodes = unit.Nodes.RemoveNode(nodeId),
            Connections = unit.Connections.Where(c => c.SourceConnectorId.NodeId == nodeId || c.TargetConnectorId.NodeId == nodeId)
                .Aggregate(unit.Connections, (acc, c) => acc.RemoveConnection(c.Id))
        };
        return newUnit;
    }

    public static IEnumerable<Connection> GetConnectionsByTarget(this Unit.Compound unit, Node targetNode, Predicate<Node>? filter = default)
    {
        // When a filter rejects the target node itself, the sequence is empty. This is an
        // iterator, so nothing runs until it is enumerated.
        if (filter?.Invoke(targetNode) is false)
            yield break;
        
        foreach (Connection targetConnection in unit.Connections.GetConnectionsByTarget(targetNode.Id))
        {
            // A connection is skipped only if its source node is found and the filter rejects it.
            // A connection whose source node is missing from the unit is still yielded.
            if (filter != null && unit.Nodes.TryGetNode(targetConnection.SourceConnectorId.NodeId, out Node? sourceNode) && !filter(sourceNode))
                continue;

            yield return targetConnection;
        }
    }

    public static IEnumerable<Connection> GetConnectionsBySource(this Unit.Compound unit, Node sourceNode, Predicate<Node>? filter = default)
    {
        if (filter?.Invoke(sourceNode) is false)
            yield break;
        
        // This mirrors GetConnectionsByTarget, with source and target swapped.
        foreach (Connection sourceConnection in unit.Connections.GetConnectionsBySource(sourceNode.Id))
        {
            if (filter != null && unit.Nodes.TryGetNode(sourceConnection.TargetConnectorId.NodeId, out Node? targetNode) && !filter(targetNode))
                continue;

            yield return sourceConnection;
        }
    }

    public static bool ValidateConnection(this Unit.Compound unit, Project project, Hardware hardware, LinkedNodePath? linkedNodePath, ConnectorId sourceConnectorId, ConnectorId targetConnectorId, out ParameterValueType valueType)
    {
        // Five checks must all pass: the source node exists, it has the source parameter as an
        // output, the target node exists, it has the target parameter as an input, and both value
        // types are exactly equal. Hardware is used only for the input lookup.
        if (unit.Nodes.TryGetNode(sourceConnectorId.NodeId, out Node? sourceNode)
            && sourceNode.FindOutput(sourceConnectorId.ParameterId, project, linkedNodePath) is { } sourceOutput
            && unit.Nodes.TryGetNode(targetConnectorId.NodeId, out Node? targetNode)
            && targetNode.FindInput(targetConnectorId.ParameterId, project, hardware, linkedNodePath) is { } targetInput
            && targetInput.ValueType == sourceOutput.ValueType)
        {
            valueType = sourceOutput.ValueType;
            return true;
        }
 
        // On any failure the out value is Unknown, so callers get a defined value even when the
        // method returns false.
        valueType = ParameterValueType.Unknown;
        return false;
    }
    
    public static IEnumerable<CodeGenerationOutputCandidateNode> GetCodeGenOutputNodeCandidates(this Unit.Compound unit, LinkContext linkContext, Project project, NodeId? startNodeId)
    {
        // A candidate is enabled, has exactly one tensor output and is not skipped by the link
        // context. A node with two tensor outputs is excluded. The query is lazy until ToArray
        // runs at the end.
        IEnumerable<Node> enabledNodesWithTensorOutput = unit.Nodes
            .Where(n => n.Info.IsEnabled && n.FindOutputs(project, linkContext.LinkedNodePath).Count(p => p.ValueType == ParameterValueType.Tensor) == 1 && !linkContext.IsNodeSkipped(n.Id))
            .OrderBy(n => n.Info.UserName)
            .ThenBy(n => n.Type);

        var available = new HashSet<NodeId>();

        // Without a start node, the set stays empty and every candidate is returned with its flag
        // false.
        if (startNodeId != null)
        {
            available.Add(startNodeId.Value);

            bool foundNewAvailable;
            // This is a fixed-point flood fill. Each pass scans all connections, and it repeats
            // until a pass adds nothing. A connection extends the set only if both of its nodes
            // are enabled.
            do
            {
                foundNewAvailable = false;
                foreach (Connection connection in unit.Connections)
                {
                    // A target that has time-domain synchronization is never added, so propagation
                    // also stops there. The start node is seeded even if it is disabled, but a
                    // disabled start propagates nothing.
                    if (available.Contains(connection.SourceNodeId) && !available.Contains(connection.TargetNodeId) && unit.Nodes.FindNode<Node>(connection.SourceNodeId)?.Info.IsEnabled == true
                        && unit.Nodes.FindNode<Node>(connection.TargetNodeId)?.Info.IsEnabled == true && !linkContext.NodesWithTimeDomainSynchronization.Contains(connection.TargetNodeId))
                    {
                        available.Add(connection.TargetNodeId);
                        foundNewAvailable = true;
                    }
                }
            } while (foundNewAvailable);
        }

        // The flag is true for candidates reached downstream of the start, and false for the start
        // node itself. Order is by user name, then by type.
        return enabledNodesWithTensorOutput.Select(n => new CodeGenerationOutputCandidateNode(n.Id, available.Contains(n.Id) && n.Id != startNodeId)).ToArray();
    }
    
    /// <summary>
    /// Example: S→A→B→T with X→A, where X is not reachable from S. Forward from S gives {S,A,B,T}.
    /// Backward from T gives {T,B,A,S,X}. The intersection is {S,A,B,T}, and the final backward
    /// pass adds X, so the result includes inputs that feed the path.
    /// </summary>
    public static IEnumerable<NodeId> GetReachableNodeIds(this Unit.Compound unit, IEnumerable<NodeId> startNodeId, IEnumerable<NodeId> stopNodeId)
    {
        // Nodes can be reached by going forward from startNode.
        ISet<NodeId> Forward(IEnumerable<NodeId> nodeIds)
        {
            // Start ids are seeded whether or not they are enabled. Duplicate ids in the input
            // collapse in the set.
            HashSet<NodeId> forward = new HashSet<NodeId>(nodeIds);
            
            // While there are new nodes to look at.
            bool anyChanges;
            do
            {
                anyChanges = false;
                
                // For all connections...
                foreach (var connection in unit.Connections)
                {
                    // ...if the source node is forward and the target node is not, then the target can be reached.
                    if (forward.Contains(connection.SourceNodeId) 
                        && !forward.Contains(connection.TargetNodeId)
                        && unit.Nodes.FindNode<Node>(connection.SourceNodeId)?.Info.IsEnabled == true
                        && unit.Nodes.FindNode<Node>(connection.TargetNodeId)?.Info.IsEnabled == true)
                    {
                        forward.Add(connection.TargetNodeId);
                        anyChanges = true;
                    }   
                }
            } while (anyChanges);
            // Stop nodes do not halt the forward pass. Anything downstream of them drops out only
            // at the intersection.
            return forward;
        }
        
        // Nodes can be reached by going backwards from stopNode.
        ISet<NodeId> Backward(IEnumerable<NodeId> nodeIds)
        {
            HashSet<NodeId> backwards = new HashSet<NodeId>(nodeIds);
            
            // While there are new nodes to look at.
            bool anyChanges;
            do
            {
                anyChanges = false;
                
                // For all connections...
                foreach (var connection in unit.Connections)
                {
                    // ...if the target node is backwards and the source node is not, then the source can be reached.
                    if (backwards.Contains(connection.TargetNodeId) 
                        && !backwards.Contains(connection.SourceNodeId)
                        && unit.Nodes.FindNode<Node>(connection.TargetNodeId)?.Info.IsEnabled == true
                        && unit.Nodes.FindNode<Node>(connection.SourceNodeId)?.Info.IsEnabled == true)
                    {    
                        backwards.Add(connection.SourceNodeId);
                        anyChanges = true;
                    }
                }
            } while (anyChanges);
            return backwards;
        }

        // Both sets are computed in full before intersecting. The result is a set, so its order
        // carries no meaning.
        var forwardSet = Forward(startNodeId);
        var backwardSet = Backward(stopNodeId);

        // The intersection of forward from the starts and backwards from the stops, extended backwards, is the scope.
        return Backward(forwardSet.Intersect(backwardSet));
    }
    
    public static bool CanUnwrapNode(this Unit.Compound unit, NodeId nodeId, Project project, LinkedNodePath? linkedNodePath = default)
    {
        // An unknown node id gives false rather than throwing.
        if (!unit.Nodes.TryGetNode(nodeId, out Node? node))
            return false;

        // The arms are tried in order. With a path, a Unit node counts only if the link results
        // for that path hold a compound unit generated under this node id. Without a path, the
        // unit it references must itself be compound. A .NET node needs both a path and such a
        // generated compound unit.
        return node switch
        {
            // Unit node using link context unit
            Node.Unit when linkedNodePath is { } nodePath => 
                project.LinkResults?.Contexts.GetValueOrDefault(nodePath)?.GeneratedUnits.GetValueOrDefault(nodeId) is Unit.Compound,
            
            // Unit node without link context unit
            Node.Unit unitNode => 
                project.FindUnit(unitNode.UnitId) is Unit.Compound,
            
            // .NET node with link context unit
            Node.DotNet when linkedNodePath is { } nodePath && 
                project.LinkResults?.Contexts.GetValueOrDefault(nodePath) is { } dotNetContext &&
                dotNetContext.GeneratedUnits.GetValueOrDefault(nodeId) is Unit.Compound => 
                true,
            
            _ => false
        };
    }
    
    public static Unit.Compound UnwrapNode(this Unit.Compound unit, NodeId nodeId, Project project, LinkedNodePath? linkedNodePath = default)
    {
        // An unknown id returns the unit unchanged.
        if (!unit.Nodes.TryGetNode(nodeId, out Node? nodeToUnwrap))
           return unit; 

        // Only Unit and .NET nodes carry overrides here. Any other kind yields null and ends the
        // method at the check below.
        EntityCollection<ParameterId, object>? parameterValueOverrides = nodeToUnwrap switch
        {
            Node.Unit unitNode => unitNode.ParameterValueOverrides,
            Node.DotNet dotNetNode => dotNetNode.ParameterValueOverrides,
            _ => null
        };

        // With a path whose context lacks a compound unit generated for this node, the first when
        // clause fails. A Unit node then falls to the next arm and is resolved from the project by
        // its unit id.
        Unit.Compound? unitToUnwrap = nodeToUnwrap switch
        {
            // When we have a link context and it contains the node (new method)
            Node.Unit when linkedNodePath is { } nodePath &&
                project.LinkResults?.Contexts.TryGetValue(nodePath, out var linkContext) == true &&
                linkContext.GeneratedUnits.TryGetValue(nodeId, out var generatedUnit) &&
                generatedUnit is Unit.Compound compoundUnit => compoundUnit,
            
            // When no link context is present (legacy method)
            Node.Unit unitNode => project.FindUnit(unitNode.UnitId) as Unit.Compound,
            
            Node.DotNet when linkedNodePath is { } nodePath && 
                project.LinkResults?.Contexts.TryGetValue(nodePath, out var dotNetLinkContext) == true &&
                dotNetLinkContext.GeneratedUnits.TryGetValue(nodeId, out var dotNetGeneratedUnit) &&
                dotNetGeneratedUnit is Unit.Compound dotNetCompoundUnit => dotNetCompoundUnit,
                
            _ => null
        };
        
        // Either lookup failing leaves the unit as it was, so a non-unwrappable node is a no-op
        // rather than an error.
        if (parameterValueOverrides == null || unitToUnwrap == null)
            return unit;
        
        // Collect incoming and outgoing connections to the node to unwrap.
        UnitId ownerUnitId = nodeToUnwrap.Info.OwnerUnitId;
        // These are captured before RemoveNode runs, because RemoveNode deletes every connection
        // touching the node.
        var incomingConnection = unit.Connections.GetConnectionsByTarget(nodeId).ToList();
        var outgoingConnections = unit.Connections.GetConnectionsBySource(nodeId).ToList();
        
        // This maps inner node ids to their copies' new ids. Inner nodes missing from the map are
        // treated below as boundary nodes.
        Dictionary<NodeId, NodeId> oldToNewNodeIds = new Dictionary<NodeId, NodeId>();

        // These hold the minimum X and Y over the copied nodes only. If nothing is copied they
        // stay at MaxValue, but the move loop then has no nodes to move.
        double leftMostPosition = double.MaxValue;
        double topMostPosition = double.MaxValue;
        

        // Remove the node from the unit.
        Unit.Compound newUnit = unit.RemoveNode(nodeId);
        // New nodes accumulate in this local collection and are attached to the unit only after
        // they have been repositioned.
        var nodes = newUnit.Nodes;
        
        // Create new nodes from the inner unit.
        foreach (Node innerNode in unitToUnwrap.Nodes)
        {
            // Parameter nodes that are bypassed by direct connections are not copied.
            bool hasExternalConnections = innerNode switch
            {
                Node.ParameterInput innerNodeParameterInput => incomingConnection.Any(c => c.TargetParameterId == innerNodeParameterInput.ExternalInput.Id),
                Node.ParameterOutput innerNodeParameterOutput => outgoingConnections.Any(c => c.SourceParameterId == innerNodeParameterOutput.ExternalOutput.Id),
                _ => false
            };

            // A parameter input is dropped when it has exactly one inner connection, that
            // connection's target is not an expression or assert node, and no other inner
            // connection feeds the same target parameter. Its consumer is then wired straight from
            // the outer sources.
            bool isForwardedInput = innerNode is Node.ParameterInput
                && unitToUnwrap.Connections.GetConnectionsBySource(innerNode.Id).ToArray() is [var innerConnection]
                && unitToUnwrap.Nodes.Nodes.GetValueOrDefault(innerConnection.TargetNodeId) is not (Node.Expression or Node.Assert)
                && unitToUnwrap.Connections.GetConnectionsByTarget(innerConnection.TargetNodeId).Count(c => c.TargetParameterId == innerConnection.TargetParameterId) == 1;

            // A parameter output that is itself the source of inner connections is not copied.
            bool isConnectedOutput = innerNode is Node.ParameterOutput && unitToUnwrap.Connections.GetConnectionsBySource(innerNode.Id).Any();

            // Skipped nodes never enter the id map, so their connections are resolved through the
            // outer connections captured above.
            if (hasExternalConnections || isForwardedInput || isConnectedOutput)
                continue;

            // The bounding corner is taken before the create delegate runs, using the inner node's
            // original position.
            leftMostPosition = Math.Min(innerNode.Info.Position.X, leftMostPosition);
            topMostPosition = Math.Min(innerNode.Info.Position.Y, topMostPosition);

            // A non-tensor parameter input that still has inner connections but no outer source
            // becomes a Constant holding the override value, falling back to the contract default,
            // so the inner consumers keep a value.
            Func<NodeId, Node> create = innerNode switch
            {
                Node.ParameterInput innerNodeParameterInput when innerNodeParameterInput.ExternalInput.ValueType != ParameterValueType.Tensor && unitToUnwrap.Connections.GetConnectionsBySource(innerNode.Id).Any() => id => new Node.Constant(id, innerNode.Info with { OwnerUnitId = ownerUnitId }, innerNodeParameterInput.ExternalInput.ValueType, parameterValueOverrides!.Entities.TryGetValue(innerNodeParameterInput.ExternalInput.Id, out object? value) ? value : innerNodeParameterInput.ExternalInput.ValueContract.GetDefaultValue()),
                Node.ParameterInput innerNodeParameterInput => id => new NodeTemplate.ParameterInput(innerNode.Info.UserName, innerNodeParameterInput.ExternalInput.ValueContract).Instantiate(id, ownerUnitId, innerNode.Info.Position.X, innerNode.Info.Position.Y, innerNode.Info.IsEnabled),
                Node.ParameterOutput innerNodeParameterOutput => id => new NodeTemplate.ParameterOutput(innerNode.Info.UserName, innerNodeParameterOutput.ExternalOutput.ValueType).Instantiate(id, ownerUnitId, innerNode.Info.Position.X, innerNode.Info.Position.Y, innerNode.Info.IsEnabled),
                Node.ParameterizedNode innerNodeParameterizedNode => id =>
                {
                    // Relative file references are rebased from the inner unit's folder to the owner unit's folder.
                    FileSystemPath? innerParentPath = project.FindUnitPath(unitToUnwrap.Id)?.ParentPath;
                    // Rebasing needs the folders of both the inner unit and the owner unit. If
                    // either path is unknown, file overrides are copied unchanged.
                    FileSystemPath? ownerParentPath = project.FindUnitPath(ownerUnitId)?.ParentPath;
                    
                    if (innerParentPath != null && ownerParentPath != null)
                    {
                        // Inputs are looked up with empty hardware and no link path. Only inputs
                        // typed as file references are considered.
                        IEnumerable<InputParameter>? fileRefInputs = innerNodeParameterizedNode.FindInputs(project, new Hardware(EntityCollection<BoardId, Board>.Empty, EntityCollection<CameraId, Camera>.Empty), null)?.Where(i => i.ValueType == ParameterValueType.FileReference);                        
                        if (fileRefInputs != null)
                        {
                            foreach (InputParameter input in fileRefInputs)
                            {
                                // Only string overrides are touched. Absolute paths and non-string
                                // values keep their original form.
                                if (innerNodeParameterizedNode.ParameterValueOverrides.TryGet(input.Id, out object? value) && value is string pathString)
                                {
                                    FileSystemPath filePath = new FileSystemPath(pathString);
                                    
                                    if (!filePath.IsAbsolute)
                                    {
                                        // The value is first anchored to the inner unit's folder
                                        // and then expressed relative to the owner unit's folder.
                                        FileSystemPath absolutePath = innerParentPath.Value.CombineWith(filePath);
                                        FileSystemPath newRelativePath = absolutePath.RelativeTo(ownerParentPath.Value);
                                        // Reassigning the local variable lets each rewritten input
                                        // build on the previous one when a node has several file
                                        // inputs.
                                        innerNodeParameterizedNode = innerNodeParameterizedNode with
                                        {
                                            ParameterValueOverrides = innerNodeParameterizedNode.ParameterValueOverrides.Set(input.Id, newRelativePath.Path)
                                        };
                                    }
                                }
                            }
                        }
                    }
                    
                    // The copy takes the id from AddNew and the owner unit id. Its position is
                    // still the inner one until the move pass.
                    return innerNodeParameterizedNode with
                    {
                        Id = id, 
                        Info = innerNode.Info with { OwnerUnitId = ownerUnitId }
                    };
                },
                _ => id => innerNode with
                {
                    Id = id, 
                    Info = innerNode.Info with { OwnerUnitId = ownerUnitId }
                }
            };
            
            // Each AddNew returns a new collection that the next iteration builds on.
            nodes = nodes.AddNew(create, out Node newNode);
            // Add throws on a duplicate key. Inner node ids are expected to be unique within the
            // inner unit.
            oldToNewNodeIds.Add(innerNode.Id, newNode.Id);
        }
        
        // Move to relative position.
        foreach (NodeId key in oldToNewNodeIds.Values)
        {
            // Example: copied nodes at (100,50) and (300,200), with the removed node at (10,20).
            // The minima are (100,50), so each node gets Move(-90, -30).
            nodes = nodes.UpdateNode(key, MoveToRelativePosition);
        }

        // Attach nodes to new unit.
        newUnit = newUnit with { Nodes = nodes };

        // Each inner connection is rebuilt with ends remapped to copies, or expanded through the
        // outer connections when an end is a skipped parameter node.
        foreach (Connection connectionToWrap in unitToUnwrap.Connections)
        {
            ConnectorId[] sourceConnectorIds;
            {
                if (oldToNewNodeIds.TryGetValue(connectionToWrap.SourceNodeId, out NodeId sourceNodeId))
                {
                    // A copied source keeps its parameter id and only swaps in the copy's node id.
                    sourceConnectorIds = [connectionToWrap.SourceConnectorId with { NodeId = sourceNodeId }];
                }
                else
                {
                    // A skipped parameter input fans in from every outer connection that targeted
                    // the matching external input. Example: outer A.y→N.p with inner P(p)→K.in
                    // gives A.y→K′.in. Any other unmapped source yields no connectors.
                    sourceConnectorIds = unitToUnwrap.Nodes.Nodes.GetValueOrDefault(connectionToWrap.SourceNodeId) is Node.ParameterInput innerSourceNodeParameterInput ? incomingConnection.Where(c => c.TargetParameterId == innerSourceNodeParameterInput.ExternalInput.Id).Select(c => c.SourceConnectorId).ToArray() : [];
                }
            }

            ConnectorId[] targetConnectorIds;
            {
                if (oldToNewNodeIds.TryGetValue(connectionToWrap.TargetNodeId, out NodeId targetNodeId))
                {
                    targetConnectorIds = [connectionToWrap.TargetConnectorId with { NodeId = targetNodeId }];
                }
                else
                {
                    // This mirrors the source side. A skipped parameter output fans out to every
                    // outer target that read the matching external output. Otherwise there are no
                    // connectors.
                    targetConnectorIds = unitToUnwrap.Nodes.Nodes.GetValueOrDefault(connectionToWrap.TargetNodeId) is Node.ParameterOutput innerTargetNodeParameterOutput ? outgoingConnections.Where(c => c.SourceParameterId == innerTargetNodeParameterOutput.ExternalOutput.Id).Select(c => c.TargetConnectorId).ToArray() : [];
                }
            }
            
            // If the connections is directly from an original parameter input to an original parameter output, we need to set its value instead.
            if (sourceConnectorIds.Length == 0 && targetConnectorIds is [{ } t])
            {
                // The value is the outer node's override for that input if one is set, else the
                // contract default. It is written onto the single target connector.
                if (unitToUnwrap.Nodes.TryGetNode(connectionToWrap.SourceNodeId, out Node? sourceNode) && sourceNode is Node.ParameterInput parameterInput)
                {
                    InputParameter inputParameter = parameterInput.ExternalInput;
                    object parameterValue = parameterValueOverrides.Entities.TryGetValue(inputParameter.Id, out object? overrideValue) ? overrideValue : inputParameter.ValueContract.GetDefaultValue();
                    newUnit = newUnit.SetConnectorValueOverride(project, t, parameterValue);
                }
            }
            
            // Connect all source connectors to the target connectors.
            foreach (ConnectorId sourceConnectorId in sourceConnectorIds)
            {
                // This takes every pairing of sources and targets. Two sources and three targets
                // give six connections, and an empty side gives none.
                foreach (ConnectorId targetConnectorId in targetConnectorIds)
                {
                    newUnit = newUnit.AddConnection(sourceConnectorId.NodeId, sourceConnectorId.ParameterId, targetConnectorId.NodeId, targetConnectorId.ParameterId);
                }
            }
        }
        // The unit returned here already has the node removed, the copies added and all
        // connections rebuilt.
        return newUnit;
                
        // The local function captures the minima by reference. It is called only after the copy
        // loop, so it sees their final values.
        Node MoveToRelativePosition(Node n)
        {
            // The offset is the removed node's position minus the bounding corner, applied to each
            // copy.
            return n.Move(-leftMostPosition + nodeToUnwrap.Info.Position.X, -topMostPosition + nodeToUnwrap.Info.Position.Y);
        }
    }

    public static Unit.Compound SetConnectorValueOverride(this Unit.Compound unit, Project project, ConnectorId connectorId, object value)
    {
        var newUnit = unit with
        {
            Nodes = unit.Nodes.UpdateNode(connectorId.NodeId, node =>
            {
                // Unit nodes accept an override for any parameter id. SetOrAdd covers both a new
                // key and an existing key.
                if (node is Node.Unit unitNode)
                {
                    return unitNode with
                    {
                        ParameterValueOverrides = unitNode.ParameterValueOverrides.SetOrAdd(connectorId.ParameterId, value)
                    };
                }

                // .NET nodes take the value only if the parameter is one of their declared inputs.
                // Otherwise the node falls through to the checks below.
                if (node is Node.DotNet dotNetNode && dotNetNode.Inputs.TryGet(connectorId.ParameterId, out _))
                {
                    return dotNetNode with
                    {
                        ParameterValueOverrides = dotNetNode.ParameterValueOverrides.SetOrAdd(connectorId.ParameterId, value)
                    };
                }
                    
                // Device nodes accept an override for any parameter id, as Unit nodes do.
                if (node is Node.Device deviceNode)
                {
                    return deviceNode with
                    {
                        ParameterValueOverrides = deviceNode.ParameterValueOverrides.SetOrAdd(connectorId.ParameterId, value)
                    };
                }

                // A constant ignores the parameter id and replaces its single value, which is how
                // values reach the Constant nodes created by UnwrapNode.
                if (node is Node.Constant valueNode)
                {
                    return valueNode with
                    {
                        Value = value
                    };
                }

                // Any other node kind is returned unchanged, so the value is silently dropped.
                return node;
            })
        };
        return newUnit;
    }
}
