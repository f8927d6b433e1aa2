/*
 * Holds the editor state of one compound unit document as an immutable record: the unit graph, the
 * selection, the view transform, per-node UI data and a cache of connection value types. Every
 * operation returns a new record built with `with` and leaves the receiver unchanged, so callers
 * replace their stored state with the result. Edits to the graph go through the unit's node and
 * connection collections (UpdateNode, SetNode, AddNew, RemoveNodes). Reload, SetUnit,
 * AddConnection, Paste and UnwrapNode re-run ValidateConnection to fill ConnectionValueTypes, and
 * deletions prune the node-keyed dictionaries. Validation reads the current LinkedNodePath, which
 * UpdateLinkedNodePath derives from RelativeNodePath and the project's link results.
 */
using System.Collections.Immutable;
using Drarelix.Viper.Model.Extensions;
using Brirotra;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Object;
using static Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Model;

/// <summary>
/// Several methods return `this` itself when nothing changes, so a caller can detect a no-op by
/// reference. The dictionaries are keyed by node or connection id and are pruned by the delete,
/// reload and set-unit paths. ConnectionValueTypes holds the value type that validation found for
/// each connection. PropertyGridNodeId names the node shown in the property grid; the selection
/// methods keep it in step with SelectedNodeIds.
/// </summary>
public sealed record CompoundUnitDocumentState(
    DocumentId DocumentId,
    bool IsReadOnly,
    bool IsGenerated,
    bool IsSaving,
    DateTime LastModified,
    FileSystemPath? UnitFilePath,
    RelativeNodePath? RelativeNodePath,
    LinkedNodePath? LinkedNodePath,
    Compound Unit,
    IImmutableSet<NodeId> SelectedNodeIds,
    IImmutableSet<ConnectionId> SelectedConnectionIds,
    IImmutableDictionary<NodeId, bool> ShowDefaultValueConnectorOverrides,
    IImmutableDictionary<NodeId, IImmutableSet<UiCommand>> ExecutableNodeUiCommands,
    IImmutableDictionary<NodeId, IImmutableDictionary<ParameterId, ParameterValueContract>> NodeValueContractOverrides,
    IImmutableDictionary<ConnectionId, ParameterValueType> ConnectionValueTypes,
    ViewTransform ViewTransform,
    NodeId? PropertyGridNodeId,
    bool IsModified,
    bool ShowConnectionValues,
    bool HasPendingReload,
    bool IsAskingForReload)
{
    /// <summary>
    /// True when at least one node or one connection is selected. PropertyGridNodeId plays no part
    /// in this check.
    /// </summary>
    public bool HasSelection => SelectedNodeIds.Any() || SelectedConnectionIds.Any();

    /// <summary>
    /// All four conditions must hold. For example, a modified document that is currently saving
    /// gives false until IsSaving is cleared again.
    /// </summary>
    public bool CanSaveDocument => IsModified && !IsReadOnly && !IsSaving && !IsGenerated;

    /// <summary>
    /// Needs a selection on an editable, non-generated document. Unlike CanSaveDocument, neither
    /// the saving flag nor the modified flag is consulted here.
    /// </summary>
    public bool CanDeleteSelection => HasSelection && !IsReadOnly && !IsGenerated;

    /// <summary>
    /// All returns true for an empty sequence, so a unit with no nodes also reports that it needs a
    /// layout. Otherwise, every node must still sit at the default value of its position.
    /// </summary>
    public bool RequiresInitialLayout => Unit.Nodes.All(n => n.Info.Position == default);

    /// <summary>
    /// Replaces the unit with a freshly loaded version. State tied to nodes and connections that no
    /// longer exist is dropped, and the modified and reload flags are reset. The view transform and
    /// the document flags stay as they are.
    /// </summary>
    public CompoundUnitDocumentState Reload(Project project, Hardware hardware, Compound unit, DateTime lastModified)
    {
        // Despite their names, these two sets hold the ids that exist in the current unit but are
        // absent from the reloaded one. In other words, they are the removed nodes and
        // connections, used below to prune the selection and the per-node maps.
        var unitNodeIds = Unit.Nodes.Nodes.Keys.Except(unit.Nodes.Nodes.Keys)
                              .ToHashSet();
        var unitConnectionIds = Unit.Connections.Ids.Except(unit.Connections.Ids)
                                    .ToHashSet();

        // The value types are rebuilt from scratch against the new unit rather than patched,
        // because connections that survive the reload may now resolve to a different type.
        var connectionValueTypes = ConnectionValueTypes.Clear();

        foreach (var connection in unit.Connections)
        {
            // Connections that fail validation get no entry, so ConnectionValueTypes can hold
            // fewer ids than the unit has connections.
            if (unit.ValidateConnection(project, hardware, LinkedNodePath, connection.SourceConnectorId, connection.TargetConnectorId, out var valueType))
            {
                connectionValueTypes = connectionValueTypes.Add(connection.Id, valueType);
            }
        }

        // The property grid keeps its node unless that node was removed. Example: if node N is
        // shown and the reload drops N, PropertyGridNodeId becomes null. A surviving node stays
        // shown.
        return this with
               {
                   LastModified = lastModified,
                   Unit = unit,
                   SelectedNodeIds = SelectedNodeIds.Except(unitNodeIds),
                   SelectedConnectionIds = SelectedConnectionIds.Except(unitConnectionIds),
                   ShowDefaultValueConnectorOverrides = ShowDefaultValueConnectorOverrides.RemoveRange(unitNodeIds),
                   ExecutableNodeUiCommands = ExecutableNodeUiCommands.RemoveRange(unitNodeIds),
                   NodeValueContractOverrides = NodeValueContractOverrides.RemoveRange(unitNodeIds),
                   ConnectionValueTypes = connectionValueTypes,
                   PropertyGridNodeId = PropertyGridNodeId is { } nodeId && unitNodeIds.Contains(nodeId)
                                            ? null
                                            : PropertyGridNodeId,
                   IsModified = false,
                   HasPendingReload = false,
                   IsAskingForReload = false
               };
    }

    // View operations

    public CompoundUnitDocumentState Pan(double deltaX, double deltaY)
    {
        // Panning only changes the view transform; the unit and the selection are untouched.
        return this with
               {
                   ViewTransform = ViewTransform.Pan(deltaX, deltaY)
               };
    }

    /// <summary>
    /// (x, y) is the point that ViewTransform.ZoomAroundPoint keeps fixed while it applies delta.
    /// No other state changes.
    /// </summary>
    public CompoundUnitDocumentState ZoomAroundPoint(double x, double y, double delta)
    {
        return this with
               {
                   ViewTransform = ViewTransform.ZoomAroundPoint(x, y, delta)
               };
    }

    // Unit operations

    public CompoundUnitDocumentState AddLibraryNode(NodeTemplate template, double x, double y)
    {
        // AddNew allocates the id and hands it to the factory, which instantiates the template
        // inside this unit at (x, y). The resulting node comes back through the out parameter.
        var nodes = Unit.Nodes.AddNew(id => template.Instantiate(id, Unit.Id, x, y), out var newNode);

        // The new node becomes the only selected item and the property grid target. Any selected
        // connections are deselected.
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = nodes
                          },
                   SelectedNodeIds = SelectedNodeIds.Clear().Add(newNode.Id),
                   SelectedConnectionIds = SelectedConnectionIds.Clear(),
                   PropertyGridNodeId = newNode.Id
               };
    }

    /// <summary>
    /// Device nodes are added the same way as library nodes, through the template.
    /// </summary>
    public CompoundUnitDocumentState AddDeviceNode(NodeTemplate template, double x, double y)
    {
        return AddLibraryNode(template, x, y);
    }

    /// <summary>
    /// Adds a connection only if ValidateConnection accepts it. For a Boolean connection feeding an
    /// unnamed track unit, the target node also gets a user name derived from the source.
    /// </summary>
    public CompoundUnitDocumentState AddConnection(
        Project project,
        Hardware hardware,
        ConnectorId sourceConnectorId,
        ConnectorId targetConnectorId)
    {
        // The valueType reported here feeds both the naming rule below and the
        // ConnectionValueTypes cache.
        if (!Unit.ValidateConnection(project,
                                     hardware,
                                     LinkedNodePath,
                                     sourceConnectorId,
                                     targetConnectorId,
                                     out var valueType))
        {
            // A rejected connection leaves the state untouched, and the same instance is returned.
            return this;
        }

        // The new connection's SourceNodeId and TargetNodeId are read below. They locate the nodes
        // that the two connector ids point at.
        var connections =
            Unit.Connections.AddNew(id => new Connection(id, sourceConnectorId, targetConnectorId), out var connection);

        // The update lambda returns the target node unchanged in every case except the auto-naming
        // one, so most connections leave Nodes as it was.
        var nodes = Unit.Nodes.UpdateNode(
            connection.TargetNodeId,
            targetNode =>
            {
                // Naming applies only to Boolean connections. A target that already has a
                // non-blank user name is never renamed. If the source node cannot be found in the
                // unit, the target is also left as it is.
                if (valueType != ParameterValueType.Boolean
                    || !string.IsNullOrWhiteSpace(targetNode.Info.UserName)
                    || !Unit.Nodes.TryGetNode(connection.SourceNodeId, out var sourceNode))
                {
                    return targetNode;
                }

                string? nameSuffix = null;

                // Only unit nodes whose UnitId carries a non-null Id can get a suffix.
                if (targetNode is Node.Unit unitNode && unitNode.UnitId is { Id: { } id })
                {
                    // Each of the three listed unit ids maps to its own suffix word. Any other id
                    // yields null, so the target keeps no generated name.
                    nameSuffix = id switch
                                 {
                                     "MiveLia.Modules.DataTrack" => "Data",
                                     "MiveLia.Modules.LabelTrack" => "Labels",
                                     "MiveLia.Modules.LiveVideoTrack" => "Video",
                                     _ => null
                                 };
                }

                if (nameSuffix is null)
                {
                    return targetNode;
                }

                // The base of the name is the source's user name when it is set, otherwise the
                // display name that the project gives the source node.
                var name = !string.IsNullOrWhiteSpace(sourceNode.Info.UserName)
                               ? sourceNode.Info.UserName
                               : sourceNode.GetDisplayName(project);

                // When the source has more than one output, the output's display name is inserted
                // so names stay distinct per output. Example: source user name "S", output display
                // name "Out", a data-track target gives "S Out Data". A single-output source gives
                // "S Data".
                if (sourceNode.FindOutputs(project, LinkedNodePath).Count() > 1)
                {
                    var sourceOutputName =
                        sourceNode.FindOutput(connection.SourceParameterId, project, LinkedNodePath)?.DisplayName;

                    // A null or blank output name is skipped, so no stray space is added.
                    if (sourceOutputName is not null && !string.IsNullOrWhiteSpace(sourceOutputName))
                    {
                        name += $" {sourceOutputName}";
                    }
                }

                name += $" {nameSuffix}";

                // Only Info.UserName changes on the target; every other node field is kept.
                return targetNode with
                       {
                           Info = targetNode.Info with
                                  {
                                      UserName = name
                                  }
                       };
            });

        // Connections and Nodes are replaced together on the same unit copy. Add throws on a
        // duplicate key, so this relies on the id from AddNew not already being a key. The
        // selection is left as it was.
        return this with
               {
                   Unit = Unit with
                          {
                              Connections = connections,
                              Nodes = nodes
                          },
                   ConnectionValueTypes =
                       ConnectionValueTypes.Add(connection.Id,
                                                valueType)
               };
    }

    /// <summary>
    /// Adds to the current selection instead of replacing it. The property grid target is taken
    /// from the combined set, so it may be an earlier selected node rather than one of those passed
    /// in.
    /// </summary>
    public CompoundUnitDocumentState Select(IEnumerable<NodeId> nodeIds, IEnumerable<ConnectionId> connectionIds)
    {
        var newNodeIds = SelectedNodeIds.Union(nodeIds);

        return this with
               {
                   SelectedNodeIds = newNodeIds,
                   SelectedConnectionIds = SelectedConnectionIds.Union(connectionIds),
                   PropertyGridNodeId = newNodeIds.FirstOrDefault()
               };
    }

    /// <summary>
    /// Removes the given ids from the selection. The property grid keeps its node only while that
    /// node is still selected; otherwise it becomes null.
    /// </summary>
    public CompoundUnitDocumentState Deselect(IEnumerable<NodeId> nodeIds, IEnumerable<ConnectionId> connectionIds)
    {
        var newNodeIds = SelectedNodeIds.Except(nodeIds);

        return this with
               {
                   SelectedNodeIds = newNodeIds,
                   SelectedConnectionIds = SelectedConnectionIds.Except(connectionIds),
                   PropertyGridNodeId = PropertyGridNodeId is { } nodeId && newNodeIds.Contains(nodeId) ? nodeId : null
               };
    }

    /// <summary>
    /// Clears both selections and the property grid target. The unit itself is not changed.
    /// </summary>
    public CompoundUnitDocumentState DeselectAll()
    {
        return this with
               {
                   SelectedNodeIds = SelectedNodeIds.Clear(),
                   SelectedConnectionIds = SelectedConnectionIds.Clear(),
                   PropertyGridNodeId = null
               };
    }

    /// <summary>
    /// Applies Move with the same delta to every selected node through UpdateSelectedNodes.
    /// </summary>
    public CompoundUnitDocumentState MoveSelectedNodes(double deltaX, double deltaY)
    {
        return UpdateSelectedNodes(node => node.Move(deltaX, deltaY));
    }

    /// <summary>
    /// Parameter input and output nodes are skipped. Nodes that already have the requested flag are
    /// returned as the same instance. Note that || binds tighter than ?:, so either condition
    /// selects the unchanged node.
    /// </summary>
    public CompoundUnitDocumentState SetSelectedNodesIsEnabled(bool enabled)
    {
        return UpdateSelectedNodes(node => node.Info.IsEnabled == enabled
                                           || node is Node.ParameterInput or Node.ParameterOutput
                                               ? node
                                               : node with
                                                 {
                                                     Info = node.Info with
                                                            {
                                                                IsEnabled = enabled
                                                            }
                                                 });
    }

    /// <summary>
    /// Removes the selected nodes, every connection that is selected or attached to a selected
    /// node, and all cached data for them. Afterwards it clears the selection and the property grid
    /// target.
    /// </summary>
    public CompoundUnitDocumentState DeleteSelectedItems()
    {
        // With nothing selected, the same instance is returned.
        if (!HasSelection)
        {
            return this;
        }

        // Nodes
        var nodeIdsToDelete = SelectedNodeIds;
        // Nodes are removed first. The connection query below reads the original Unit.Connections,
        // so it still sees links to the deleted nodes.
        var unit = Unit with { Nodes = Unit.Nodes.RemoveNodes(nodeIdsToDelete) };

        // Connections
        var connectionIdsToDelete = SelectedConnectionIds.Union(Unit.Connections
                                                                    .Where(c => SelectedNodeIds.Contains(c.SourceNodeId)
                                                                                    || SelectedNodeIds
                                                                                        .Contains(c.TargetNodeId))
                                                                    .Select(c => c.Id));
        // The set to delete is the explicitly selected connections plus any whose source or target
        // is a selected node. Without the second part, deleting a node would leave connections
        // pointing at a node id that no longer exists.
        unit = unit with { Connections = unit.Connections.RemoveConnections(connectionIdsToDelete) };

        // Remove value overrides
        var showDefaultValueConnectorOverrides = ShowDefaultValueConnectorOverrides
                                                .RemoveRange(nodeIdsToDelete);

        // The per-node maps are pruned with the same id set as the nodes. Ids that have no entry
        // in a map are simply not found.
        var executableNodeUiCommands = ExecutableNodeUiCommands
                                            .RemoveRange(nodeIdsToDelete);

        var nodeValueContractOverrides = NodeValueContractOverrides
                                         .RemoveRange(nodeIdsToDelete);

        // The value-type cache is pruned with the combined connection set, including the
        // connections that went away because their nodes were removed.
        var connectionValueTypes = ConnectionValueTypes
                                   .RemoveRange(connectionIdsToDelete);

        // Update state
        return this with
               {
                   Unit = unit,
                   ShowDefaultValueConnectorOverrides = showDefaultValueConnectorOverrides,
                   ExecutableNodeUiCommands = executableNodeUiCommands,
                   NodeValueContractOverrides = nodeValueContractOverrides,
                   ConnectionValueTypes = connectionValueTypes,
                   SelectedNodeIds = SelectedNodeIds.Clear(),
                   SelectedConnectionIds = SelectedConnectionIds.Clear(),
                   PropertyGridNodeId = null
               };
    }

    /// <summary>
    /// For every selected node, this drops parameter value overrides whose ids no longer match a
    /// parameter of the node's current definition. Definitions are looked up in the project for
    /// unit nodes and in the hardware for device nodes.
    /// </summary>
    public CompoundUnitDocumentState RemoveInvalidValueOverridesForSelectedNodes(Project project,
                                                                                 Hardware hardware)
    {
        return UpdateSelectedNodes(node =>
                                   {
                                       switch (node)
                                       {
                                           // A compound unit matches overrides against the keys of
                                           // its input parameters, while a function matches them
                                           // by parameter name. If FindUnit returns anything else,
                                           // including no unit, the overrides are kept unchanged.
                                           case Node.Unit parameterizedNode:
                                               // Remove overrides for parameters that no longer exist for the unit
                                               return project.FindUnit(parameterizedNode.UnitId) switch
                                                      {
                                                          Compound compoundUnit => parameterizedNode with
                                           {
                                               ParameterValueOverrides =
                                                   parameterizedNode
                                                      .ParameterValueOverrides
                                                      .RemoveRange(parameterizedNode
                                                                  .ParameterValueOverrides
                                                                  .Ids
                                                                  .Where(id => !compoundUnit
                                                                      .Nodes
                                                                      .InputParameters
                                                                      .Entities
                                                                      .ContainsKey(id)))
                                           },
                                                          Function function => parameterizedNode with
                                           {
                                               ParameterValueOverrides =
                                                   parameterizedNode
                                                      .ParameterValueOverrides
                                                      .RemoveRange(parameterizedNode
                                                                  .ParameterValueOverrides
                                                                  .Ids
                                                                  .Where(id => function
                                                                                .Parameters.All(p => p.Info.Name
                                                                                            != id.Name)))
                                           },
                                                          _ => parameterizedNode with
                                           {
                                               ParameterValueOverrides = parameterizedNode.ParameterValueOverrides
                                           }
                                                      };
                                           // DotNet nodes carry their own input list, so overrides
                                           // are checked against the node itself and no lookup is
                                           // needed.
                                           case Node.DotNet dotNetNode:
                                               // Remove overrides for parameters that no longer exist on the node
                                               return dotNetNode with
                                               {
                                                   ParameterValueOverrides = dotNetNode
                                                                            .ParameterValueOverrides
                                                                            .RemoveRange(dotNetNode
                                                                                        .ParameterValueOverrides
                                                                                        .Ids
                                                                                        .Where(id => !dotNetNode
                                                                                                   .Inputs
                                                                                                   .Entities
                                                                                                   .ContainsKey(id)))
                                               };
                                           // Device nodes are checked against the inputs of the
                                           // device found by board and device id.
                                           case Node.Device deviceNode:
                                               // Remove overrides for parameters that no longer exist on the node
                                               if (hardware.FindDevice(deviceNode.BoardId, deviceNode.DeviceId) is
                                                   { } device)
                                               {
                                                   return deviceNode with
                                                   {
                                                       ParameterValueOverrides = deviceNode
                                                                                .ParameterValueOverrides
                                                                                .RemoveRange(deviceNode
                                                                                            .ParameterValueOverrides
                                                                                            .Ids
                                                                                            .Where(id => !device
                                                                                                       .Inputs
                                                                                                       .Entities
                                                                                                       .ContainsKey(id)))
                                                   };
                                               }
                                               else
                                               {
                                                   // If the device can no longer be found on the
                                                   // hardware, every override on the node is cleared.
                                                   return deviceNode with
                                                   {
                                                       ParameterValueOverrides =
                                                           deviceNode.ParameterValueOverrides.Clear()
                                                   };
                                               }
                                           // Any other node kind has no overrides and is returned
                                           // as the same instance.
                                           default:
                                               return node;
                                       }
                                   });
    }

    /// <summary>
    /// Folds over the selected ids, applying update to each node through UpdateNode. Each id
    /// touches only its own node, so the order of the fold does not change the result. Selection
    /// and the other fields are not modified.
    /// </summary>
    private CompoundUnitDocumentState UpdateSelectedNodes(Func<Node, Node> update)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = SelectedNodeIds.Aggregate(Unit.Nodes,
                                                                (nodes, id) => nodes.UpdateNode(id, update))
                          }
               };
    }

    // Connector operations

    public CompoundUnitDocumentState ClearConnectorValueOverride(ConnectorId connectorId)
    {
        // The connector's node id locates the node and its parameter id selects the override to
        // drop from unit, DotNet and device nodes. A constant node instead resets its value to the
        // default for its value type, whatever the parameter id is. Other kinds are unchanged.
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode(connectorId.NodeId,
                                                            node => node switch
                                                                    {
                                                                        Node.Unit unit => unit with
                                                        {
                                                            ParameterValueOverrides = unit.ParameterValueOverrides
                                                                                      .Remove(connectorId
                                                                                          .ParameterId)
                                                        },
                                                                        Node.DotNet dotNet => dotNet with
                                                        {
                                                            ParameterValueOverrides = dotNet.ParameterValueOverrides
                                                                                      .Remove(connectorId
                                                                                          .ParameterId)
                                                        },
                                                                        Node.Device device => device with
                                                        {
                                                            ParameterValueOverrides = device.ParameterValueOverrides
                                                                                      .Remove(connectorId
                                                                                          .ParameterId)
                                                        },
                                                                        Node.Constant constant => constant with
                                                        {
                                                            Value = ParameterValueContract
                                                                    .FromValueType(constant.ValueType)
                                                                    .GetDefaultValue()
                                                        },
                                                                        _ => node
                                                                    })
                          }
               };
    }

    public CompoundUnitDocumentState SetConnectorValueOverride(Project project,
                                                               ConnectorId connectorId,
                                                               object? value)
    {
        // The work is delegated to the unit's own SetConnectorValueOverride with the project. Only
        // Unit is replaced.
        return this with
               {
                   Unit = Unit.SetConnectorValueOverride(project, connectorId, value)
               };
    }

    // Node operations

    public CompoundUnitDocumentState SetNodeIsEnabled(NodeId nodeId, bool isEnabled)
    {
        // Unlike SetSelectedNodesIsEnabled, this applies to a single node by id and leaves the
        // handling of each node kind to Node.SetIsEnabled.
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode(nodeId, node => node.SetIsEnabled(isEnabled))
                          }
               };
    }

    /// <summary>
    /// Changes only the one node's user name, through Node.SetUserName.
    /// </summary>
    public CompoundUnitDocumentState SetNodeUserName(NodeId nodeId, string userName)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode(nodeId, node => node.SetUserName(userName))
                          }
               };
    }

    /// <summary>
    /// Moves one node to an absolute position, whereas MoveSelectedNodes moves by a relative delta.
    /// </summary>
    public CompoundUnitDocumentState SetNodePosition(NodeId nodeId, Point position)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode(nodeId, node => node.SetPosition(position))
                          }
               };
    }

    /// <summary>
    /// Each dictionary entry updates its own node, so the order in which the entries are enumerated
    /// does not affect the result.
    /// </summary>
    public CompoundUnitDocumentState SetNodePositions(IImmutableDictionary<NodeId, Point> positions)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = positions.Aggregate(Unit.Nodes,
                                                          (nodes, kvp) => nodes.UpdateNode(kvp.Key,
                                                                                           node => node
                                                                                              .SetPosition(kvp.Value)))
                          }
               };
    }

    /// <summary>
    /// The typed UpdateNode overload takes an update over Node.Kernel; only ResourceName changes.
    /// </summary>
    public CompoundUnitDocumentState SetKernelNodeResourceName(NodeId nodeId, string resourceName)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.Kernel>(nodeId,
                                                                   node => node with { ResourceName = resourceName })
                          }
               };
    }

    /// <summary>
    /// Generates the first free name in the sequence Input, Input1, Input2 and so on. Example: with
    /// Input and Input1 present, the loop tries Input, then Input1 (suffix becomes 2), then stops
    /// at Input2. The new input starts with the Unknown value type and uses the name as both id and
    /// display name.
    /// </summary>
    public CompoundUnitDocumentState AddInputToAssertNode(NodeId nodeId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId,
                                       node =>
                                       {
                                           var inputBaseName = "Input";
                                           var inputName     = inputBaseName;
                                           var suffix        = 1;

                                           while (node.Inputs.Ids.Contains(new ParameterId(inputName)))
                                           {
                                               inputName = $"{inputBaseName}{suffix++}";
                                           }

                                           return node with
                                                  {
                                                      Inputs = node.Inputs.Add(new ParameterId(inputName),
                                                                               InputParameter.Create(ParameterValueType
                                                                                                        .Unknown,
                                                                                                    inputName,
                                                                                                    inputName))
                                                  };
                                       })
                          }
               };
    }

    /// <summary>
    /// Removes the input by id. Connections into that parameter are not touched here.
    /// </summary>
    public CompoundUnitDocumentState RemoveInputFromAssertNode(NodeId nodeId, ParameterId parameterId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId,
                                             node => node with { Inputs = node.Inputs.Remove(parameterId) })
                          }
               };
    }

    /// <summary>
    /// The new test id is one more than the largest existing id, or 1 when there are no tests.
    /// Example: ids {1, 4} give 5. Gaps left by removed tests are not filled.
    /// </summary>
    public CompoundUnitDocumentState AddTestToAssertNode(NodeId nodeId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId,
                                       node =>
                                       {
                                           var newTestId = node.Tests.Ids.Any()
                                                               ? node.Tests.Ids.Max() + 1
                                                               : 1;

                                           // A new test starts with an empty expression and an
                                           // empty error message.
                                           return node with
                                                  {
                                                      Tests = node.Tests.Add(newTestId,
                                                                             new AssertTest(string.Empty,
                                                                                  string.Empty))
                                                  };
                                       })
                          }
               };
    }

    /// <summary>
    /// Removes the test with this id from the assert node.
    /// </summary>
    public CompoundUnitDocumentState RemoveTestFromAssertNode(NodeId nodeId, int testId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId,
                                                                         node => node with
                                                                             { Tests = node.Tests.Remove(testId) })
                          }
               };
    }

    /// <summary>
    /// If the test id is unknown, the node is returned unchanged and no test is created.
    /// </summary>
    public CompoundUnitDocumentState SetAssertNodeExpressionText(NodeId nodeId, int testId, string expressionText)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId, node =>
                                                                                 {
                                                                                     if (!node.Tests
                                                                                             .TryGet(testId,
                                                                                                  out var test))
                                                                                     {
                                                                                         return node;
                                                                                     }

                                                                                     return node with
                                                                                            {
                                                                                                Tests =
                                                                                                    node.Tests
                                                                                                       .Set(testId,
                                                                                                            test with
                                                                                                            {
                                                                                                                ExpressionText
                                                                                                                    =
                                                                                                                    expressionText
                                                                                                            })
                                                                                            };
                                                                                 })
                          }
               };
    }

    /// <summary>
    /// Same shape as SetAssertNodeExpressionText, but it writes ErrorMessage. An unknown test id
    /// again leaves the node as it is.
    /// </summary>
    public CompoundUnitDocumentState SetAssertNodeErrorMessage(NodeId nodeId, int testId, string errorMessage)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Assert>(nodeId, node =>
                                                                                 {
                                                                                     if (!node.Tests
                                                                                             .TryGet(testId,
                                                                                                  out var test))
                                                                                     {
                                                                                         return node;
                                                                                     }

                                                                                     return node with
                                                                                            {
                                                                                                Tests =
                                                                                                    node.Tests
                                                                                                       .Set(testId,
                                                                                                            test with
                                                                                                            {
                                                                                                                ErrorMessage
                                                                                                                    =
                                                                                                                    errorMessage
                                                                                                            })
                                                                                            };
                                                                                 })
                          }
               };
    }

    /// <summary>
    /// Renames an editable connector. The new name doubles as the new parameter id, and connections
    /// that reference the old parameter id are not rewritten here.
    /// </summary>
    public CompoundUnitDocumentState SetEditableConnectorName(NodeId nodeId, ParameterId parameterId, string name)
    {
        var newParameterId = new ParameterId(name);
        // Swaps the id at the same index in the ordered Ids list, so the input keeps its position.
        // It then re-keys the entity under the new id with the new display name. An unknown id
        // leaves the inputs untouched.
        var updateInputs = new Func<EntityCollection<ParameterId, InputParameter>, EntityCollection<ParameterId,
            InputParameter>>(inputs =>
        {
            if (inputs.TryGet(parameterId, out var input))
            {
                int index = inputs.Ids.IndexOf(parameterId);

                // The index check covers an id that is present in Entities but missing from the
                // Ids list.
                if (index >= 0)
                {
                    return inputs with
                           {
                               Ids = inputs.Ids.SetItem(index, newParameterId),
                               Entities = inputs.Entities
                                                .Remove(parameterId)
                                                .Add(newParameterId, input with { Id = newParameterId, DisplayName = name })
                           };
                }
            }

            return inputs;
        });

        // Assert and expression inputs are renamed only when the new id is not already taken. So
        // renaming to the same name, or onto another input's name, changes nothing. An
        // expression's output keeps its id and changes only its display name.
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode(nodeId, node => node switch
                             { Node.Assert assertNode when !assertNode.Inputs.Ids.Contains(newParameterId) => assertNode with { Inputs = updateInputs(assertNode.Inputs) },
                               Node.Expression expressionNode when expressionNode.Output.Id == parameterId => expressionNode with { Output = expressionNode.Output with { DisplayName = name } },
                               Node.Expression expressionNode when !expressionNode.Inputs.Ids.Contains(newParameterId) => expressionNode with { Inputs = updateInputs(expressionNode.Inputs) },
                               _ => node })
                   }
               };
    }

    /// <summary>
    /// An input gets a fresh contract built from the value type, replacing whatever contract it
    /// had. For a constant, only ValueType changes and the stored value is not converted, unlike in
    /// SetConstantNodeType.
    /// </summary>
    public CompoundUnitDocumentState SetEditableConnectorValueType(NodeId nodeId, ParameterId parameterId,
                                                                   ParameterValueType valueType)
    {
        var updateInputs = new Func<EntityCollection<ParameterId, InputParameter>, EntityCollection<ParameterId, InputParameter>>(
            inputs => inputs.TryGet(parameterId, out var input)
                          ? inputs.Set(parameterId, input with
                               {
                                   ValueContract = ParameterValueContract.FromValueType(valueType)
                               })
                          : inputs);

        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode(nodeId, node => node switch
                             { Node.Assert assertNode => assertNode with { Inputs = updateInputs(assertNode.Inputs) },
                               Node.Expression expressionNode when expressionNode.Output.Id == parameterId => expressionNode with { Output = expressionNode.Output with { ValueType = valueType } },
                               Node.Expression expressionNode => expressionNode with { Inputs = updateInputs(expressionNode.Inputs) },
                               Node.Constant constantNode when constantNode.Output.Id == parameterId => constantNode with { ValueType = valueType },
                               _ => node })
                          }
               };
    }

    /// <summary>
    /// Uses the same free-name search as AddInputToAssertNode, here for expression nodes.
    /// </summary>
    public CompoundUnitDocumentState AddInputToExpressionNode(NodeId nodeId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Expression>(nodeId,
                                       node =>
                                       {
                                           var inputBaseName = "Input";
                                           var inputName     = inputBaseName;
                                           var suffix        = 1;

                                           while (node.Inputs.Ids.Contains(new ParameterId(inputName)))
                                           {
                                               inputName = $"{inputBaseName}{suffix++}";
                                           }

                                           return node with
                                                  {
                                                      Inputs = node.Inputs.Add(
                                                          new ParameterId(inputName),
                                                          InputParameter.Create(ParameterValueType.Unknown,
                                                                               inputName,
                                                                               inputName))
                                                  };
                                       })
                          }
               };
    }

    /// <summary>
    /// Removes the input by id. Connections into that parameter are not touched here.
    /// </summary>
    public CompoundUnitDocumentState RemoveInputFromExpressionNode(NodeId nodeId, ParameterId parameterId)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes.UpdateNode<Node.Expression>(nodeId,
                                             node => node with { Inputs = node.Inputs.Remove(parameterId) })
                          }
               };
    }

    /// <summary>
    /// Stores the expression text as given. The text is not parsed or checked here.
    /// </summary>
    public CompoundUnitDocumentState SetExpressionNodeExpressionText(NodeId nodeId, string expressionText)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.Expression>(nodeId,
                                                                       node => node with
                                                                           { ExpressionText = expressionText })
                          }
               };
    }

    /// <summary>
    /// The description lives on the node's ExternalInput, so that nested record is copied as well.
    /// </summary>
    public CompoundUnitDocumentState SetParameterInputNodeDescription(NodeId nodeId, string description)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ParameterInput>(nodeId,
                                               node => node with
                                            {
                                                ExternalInput = node.ExternalInput with { Description = description }
                                            })
                          }
               };
    }

    /// <summary>
    /// Mirrors SetParameterInputNodeDescription for the ExternalOutput of output parameter nodes.
    /// </summary>
    public CompoundUnitDocumentState SetParameterOutputNodeDescription(NodeId nodeId, string description)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ParameterOutput>(nodeId,
                                               node => node with
                                            {
                                                ExternalOutput = node.ExternalOutput with
                                                                        { Description = description }
                                            })
                          }
               };
    }

    /// <summary>
    /// Splits on the platform's Environment.NewLine and trims each entry. Lines that are empty
    /// after trimming are dropped. Example: on a "\n" platform, "A\n\n  B " gives the labels A and
    /// B.
    /// </summary>
    public CompoundUnitDocumentState SetLabelNodeLabelText(NodeId nodeId, string labelText)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.LabelList>(nodeId, node => node with
                                               {
                                                   Labels = labelText.Split(Environment.NewLine,
                                                                        StringSplitOptions.RemoveEmptyEntries
                                                                            | StringSplitOptions.TrimEntries)
                                                                    .ToImmutableArray()
                                               })
                          }
               };
    }

    /// <summary>
    /// Stores the width as given; no range is enforced here.
    /// </summary>
    public CompoundUnitDocumentState SetLabelNodeWidth(NodeId nodeId, double width)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.LabelList>(nodeId, node => node with
                                               {
                                                   Width = width
                                               })
                          }
               };
    }

    /// <summary>
    /// Only SourceParameterName changes; the node id and its connections stay the same.
    /// </summary>
    public CompoundUnitDocumentState SetApiOutputNodeParameterName(NodeId nodeId, string newName)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiOutput>(nodeId, node => node with
                                               {
                                                   SourceParameterName = newName
                                               })
                          }
               };
    }

    /// <summary>
    /// Only the description text of the API output node changes.
    /// </summary>
    public CompoundUnitDocumentState SetApiOutputNodeDescription(NodeId nodeId, string newDescription)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiOutput>(nodeId, node => node with
                                               {
                                                   Description = newDescription
                                               })
                          }
               };
    }

    /// <summary>
    /// Stores the height as given, like SetLabelNodeWidth.
    /// </summary>
    public CompoundUnitDocumentState SetLabelNodeHeight(NodeId nodeId, double height)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.LabelList>(nodeId, node => node with
                                               {
                                                   Height = height
                                               })
                          }
               };
    }

    /// <summary>
    /// Only the description of the API input node changes.
    /// </summary>
    public CompoundUnitDocumentState SetApiInputNodeDescription(NodeId nodeId, string description)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiInput>(nodeId,
                                               node => node with { Description = description })
                          }
               };
    }

    /// <summary>
    /// Replaces the value type as given, with no conversion of anything that depends on it.
    /// </summary>
    public CompoundUnitDocumentState SetApiInputNodeValueType(NodeId nodeId, ImValueType type)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiInput>(nodeId,
                                               node => node with { ValueType = type })
                          }
               };
    }

    /// <summary>
    /// Stores the frequency as given; no range is enforced here.
    /// </summary>
    public CompoundUnitDocumentState SetApiInputNodeFrequency(NodeId nodeId, double frequency)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiInput>(nodeId,
                                               node => node with { Frequency = frequency })
                          }
               };
    }

    /// <summary>
    /// Replaces the shape as given.
    /// </summary>
    public CompoundUnitDocumentState SetApiInputNodeShape(NodeId nodeId, Shape shape)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiInput>(nodeId,
                                               node => node with { Shape = shape })
                          }
               };
    }

    /// <summary>
    /// Only SourceParameterName changes; the node id and its connections stay the same.
    /// </summary>
    public CompoundUnitDocumentState SetApiInputNodeParameterName(NodeId nodeId, string newName)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.ApiInput>(nodeId, node => node with
                                               {
                                                   SourceParameterName = newName
                                               })
                          }
               };
    }

    /// <summary>
    /// Changing a constant's type also converts its stored value with ConvertValue. Choosing the
    /// current type returns the same node instance.
    /// </summary>
    public CompoundUnitDocumentState SetConstantNodeType(NodeId nodeId, ParameterValueType type)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.Constant>(nodeId, node =>
                                                                             {
                                                                                 if (node.ValueType == type)
                                                                                 {
                                                                                     return node;
                                                                                 }

                                                                                 // Convert value to the new value type
                                                                                 return node with
                                                                                        {
                                                                                            ValueType = type,
                                                                                            Value = type.ConvertValue(node.Value)
                                                                                        };
                                                                             })
                          }
               };
    }

    /// <summary>
    /// A value is kept only if its runtime type exactly equals the CLI type of the node's value
    /// type. Any other value is replaced by the type's default, and so is null whenever GetCliType
    /// yields a type. Example: an int passed to a node whose CLI type is double is not converted;
    /// it becomes the default.
    /// </summary>
    public CompoundUnitDocumentState SetConstantNodeValue(NodeId nodeId, object? value)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode<Node.Constant>(nodeId, node => node with
                                                                                     {
                                                                                         Value = value?.GetType()
                                                                                                     == node.ValueType
                                                                                                                 .GetCliType()
                                                                                                         ? value
                                                                                                         : ParameterValueContract
                                                                                                          .FromValueType(node
                                                                                                                   .ValueType)
                                                                                                          .GetDefaultValue()
                                                                                     })
                          }
               };
    }

    /// <summary>
    /// The caller supplies the whole update for the image collection node; only Unit is replaced.
    /// </summary>
    public CompoundUnitDocumentState UpdateImageCollectionNode(NodeId nodeId,
                                                               Func<Node.ImageCollection, Node.ImageCollection> update)
    {
        return this with
               {
                   Unit = Unit with
                          {
                              Nodes = Unit.Nodes
                                          .UpdateNode(nodeId, update)
                          }
               };
    }

    /// <summary>
    /// Lets the caller edit the contract of an input parameter node. The result is applied only
    /// when it is non-null, keeps the same value type and differs from the current contract. In
    /// every other case the same instance is returned.
    /// </summary>
    public CompoundUnitDocumentState UpdateInputParameterNodeContract(NodeId nodeId,
                                                                      Func<ParameterValueContract,
                                                                          ParameterValueContract> update)
    {
        // If the node is missing or is not an input parameter node, nothing changes.
        if (Unit.Nodes.FindNode<Node.ParameterInput>(nodeId) is not { } node)
        {
            return this;
        }

        var newContract = update(node.ExternalInput.ValueContract);

        // Value type of contract must match (the contract chooses how the value type is presented, eg. as a number or
        // a file path).
        if (newContract == null
            || node.ExternalInput.ValueContract.ValueType != newContract.ValueType
            || node.ExternalInput.ValueContract == newContract)
        {
            return this;
        }

        // SetNode replaces the node with the copy that carries the new contract.
        return this with
               {
                   Unit =
                       Unit with
                       {
                           Nodes = Unit.Nodes.SetNode(node with
                                   {
                                       ExternalInput =
                                           node.ExternalInput with
                                           {
                                               ValueContract = newContract
                                           }
                                   })
                       }
               };
    }

    /// <summary>
    /// Only the relative path is stored. LinkedNodePath stays stale until UpdateLinkedNodePath is
    /// called.
    /// </summary>
    public CompoundUnitDocumentState SetRelativeNodePath(RelativeNodePath? relativeNodePath)
    {
        return this with
               {
                   RelativeNodePath = relativeNodePath
               };
    }

    public CompoundUnitDocumentState UpdateLinkedNodePath(Project project)
    {
        // The linked path is null when there is no relative path or the project has no link
        // results. Otherwise it is looked up for this unit's id.
        return this with
               {
                   LinkedNodePath = RelativeNodePath is null
                                        ? (LinkedNodePath?)null
                                        : project.LinkResults?.FindLinkedNodePath(Unit.Id, RelativeNodePath)
               };
    }

    /// <summary>
    /// Swaps in a new unit, clears the whole selection and prunes the maps of removed nodes, then
    /// rebuilds the value types. Unlike Reload, it leaves LastModified, IsModified,
    /// PropertyGridNodeId and the reload flags untouched.
    /// </summary>
    public CompoundUnitDocumentState SetUnit(Project project,
                                             Hardware hardware,
                                             Compound unit)
    {
        // A unit equal to the current one by == returns the same instance, with no revalidation.
        if (unit == Unit)
        {
            return this;
        }

        // The deleted nodes are those present now but absent from the new unit. Only the
        // node-keyed maps are pruned by them, because the whole selection is cleared below.
        var deletedNodeIds = Unit.Nodes.Select(n => n.Id).Except(unit.Nodes.Select(n => n.Id)).ToList();
        var unitConnections = unit.Connections;

        // The cache is rebuilt from scratch. Connections that fail validation get no entry.
        var connectionValueTypes = ConnectionValueTypes.Clear();

        foreach (var connection in unitConnections)
        {
            if (unit.ValidateConnection(project,
                                        hardware,
                                        LinkedNodePath,
                                        connection.SourceConnectorId,
                                        connection.TargetConnectorId,
                                        out var valueType))
            {
                connectionValueTypes = connectionValueTypes.Add(connection.Id,
                                                                valueType);
            }
        }

        return this with
               {
                   Unit = unit,
                   SelectedNodeIds = SelectedNodeIds.Clear(),
                   SelectedConnectionIds = SelectedConnectionIds.Clear(),
                   ShowDefaultValueConnectorOverrides =
                       ShowDefaultValueConnectorOverrides.RemoveRange(deletedNodeIds),
                   ExecutableNodeUiCommands = ExecutableNodeUiCommands.RemoveRange(deletedNodeIds),
                   NodeValueContractOverrides = NodeValueContractOverrides.RemoveRange(deletedNodeIds),
                   ConnectionValueTypes = connectionValueTypes
               };
    }

    /// <summary>
    /// Stores the given command map after dropping entries for node ids that are not in the current
    /// unit.
    /// </summary>
    public CompoundUnitDocumentState SetExecutableNodeUiCommands(
        IImmutableDictionary<NodeId, IImmutableSet<UiCommand>> executableCommands)
    {
        // Remove UI commands for nodes that don't exist
        var deletedNodeIds = executableCommands.Keys.Except(Unit.Nodes.Select(n => n.Id)).ToList();

        // RemoveRange is called only when there is something to remove.
        if (deletedNodeIds.Any())
        {
            executableCommands = executableCommands.RemoveRange(deletedNodeIds);
        }

        return this with
               {
                   ExecutableNodeUiCommands = executableCommands
               };
    }

    /// <summary>
    /// Writes an option value: as an override for unit, DotNet and device nodes, or as the value
    /// itself for a constant. A missing node returns the same instance; other node kinds still
    /// produce a new record with the same unit.
    /// </summary>
    public CompoundUnitDocumentState SetNodeOptionParameterValue(
        Project project,
        NodeId nodeId,
        ParameterId parameterId,
        object? newValue)
    {
        if (!Unit.Nodes.TryGetNode(nodeId, out var node))
        {
            return this;
        }

        var updatedUnit = Unit;

        switch (node)
        {
            case Node.Unit unitNode:
            {
                object? currentValue;
                // Unit nodes skip the write when an override already exists and its ToString text
                // matches the new value's. Example: a stored 5 and a new "5" count as equal.
                // Without an existing override the value is always written, even a null.
                if (unitNode.ParameterValueOverrides.TryGet(parameterId, out currentValue) &&
                    ((currentValue?.ToString() == null && newValue?.ToString() == null) ||
                     (currentValue?.ToString() == newValue?.ToString())))
                {
                    return this;
                }

                var updatedUnitNode = unitNode with
                                       {
                                           ParameterValueOverrides =
                                               unitNode.ParameterValueOverrides.SetOrAdd(parameterId, newValue)
                                       };
                updatedUnit = updatedUnit with
                             { Nodes = updatedUnit.Nodes.SetNode(updatedUnitNode) };
                break;
            }

            case Node.DotNet dotNetNode:
            {
                // Update the node itself
                var updatedDotNetNode = dotNetNode with
                                         {
                                             ParameterValueOverrides =
                                                 dotNetNode.ParameterValueOverrides.SetOrAdd(parameterId,
                                                                                             newValue)
                                         };
                updatedUnit = updatedUnit with
                             { Nodes = updatedUnit.Nodes.SetNode(updatedDotNetNode) };
                break;
            }

            case Node.Device deviceNode:
            {
                var updatedDeviceNode = deviceNode with
                                         {
                                             ParameterValueOverrides =
                                                 deviceNode.ParameterValueOverrides.SetOrAdd(parameterId,
                                                                                             newValue)
                                         };
                updatedUnit = updatedUnit with
                             { Nodes = updatedUnit.Nodes.SetNode(updatedDeviceNode) };
                break;
            }

            // The constant's value is replaced as given, without the type check that
            // SetConstantNodeValue applies.
            case Node.Constant constantNode:
            {
                var updatedConstantNode = constantNode with
                                           {
                                               Value = newValue
                                           };
                updatedUnit = updatedUnit with
                             { Nodes = updatedUnit.Nodes.SetNode(updatedConstantNode) };
                break;
            }
        }

        // The result is always a new record, even when the node kind matched no case.
        return this with
               {
                   Unit = updatedUnit
               };
    }

    /// <summary>
    /// Records a contract override for one input of a node. The override is applied only when the
    /// node and input exist and the contract's value type matches the input. Afterwards, any option
    /// value override on the node is brought in line with the new contract.
    /// </summary>
    public CompoundUnitDocumentState OverrideNodeInputParameterContract(
        Project project,
        Hardware hardware,
        NodeId nodeId,
        ParameterId parameterId,
        ParameterValueContract? contract)
    {
        // Check that the node exists
        if (!Unit.Nodes.TryGetNode(nodeId, out var node))
        {
            return this;
        }

        // Check that the input exists
        if (node.FindInput(parameterId, project, hardware, LinkedNodePath) is not { } input)
        {
            return this;
        }

        // Check that the value types are compatible
        if (contract is null || input.ValueType != contract.ValueType)
        {
            return this;
        }

        // Update the override
        var overrides = NodeValueContractOverrides;

        // When the node already has overrides, a previous override for this parameter is compared
        // by IsEquivalentTo. Without one, the input's own contract is compared instead. An
        // equivalent contract returns the same instance.
        if (overrides.TryGetValue(nodeId, out var nodeOverrides))
        {
            if (nodeOverrides.TryGetValue(parameterId, out var previousOverride))
            {
                // No change
                if (contract.IsEquivalentTo(previousOverride))
                {
                    return this;
                }
            }
            else if (contract.IsEquivalentTo(input.ValueContract))
            {
                // No change
                return this;
            }

            overrides = overrides.SetItem(nodeId,
                                          nodeOverrides.SetItem(parameterId, contract));
        }
        else
        {
            // For a node with no overrides yet, the no-change test uses == against the input's
            // contract, not IsEquivalentTo.
            if (contract == input.ValueContract)
            {
                // No change
                return this;
            }

            overrides = overrides.Add(nodeId,
                                      ImmutableDictionary<ParameterId, ParameterValueContract>.Empty.Add(
                                          parameterId,
                                          contract));
        }

        // If the parameter has an option value override, then make sure it is valid for the new contract
        var updatedUnit = Unit;

        // Only parameterized nodes carry value overrides to reconcile.
        if (node is Node.ParameterizedNode parameterizedNode)
        {
            var updatedParameterizedNode = parameterizedNode;

            // With options, a missing or invalid value becomes the first option, unless that
            // option equals the contract default, since storing the default is unnecessary. In
            // that case the node is left as it is.
            if (contract.TryGetFirstOptionValue(out var firstOptionValue))
            {
                if (!updatedParameterizedNode.ParameterValueOverrides.TryGet(parameterId, out var value)
                    || !contract.IsValid(value))
                {
                    // Use the first value in the options if the current value is not valid (or not set)
                    // and it is not the same as the default value (no need to store it then).
                    if (!Equals(firstOptionValue, contract.GetDefaultValue()))
                    {
                        updatedParameterizedNode = updatedParameterizedNode with
                                                   {
                                                       ParameterValueOverrides =
                                               updatedParameterizedNode.ParameterValueOverrides
                                                           .SetOrAdd(parameterId, firstOptionValue)
                                                   };
                    }
                }
            }
            else if (updatedParameterizedNode.ParameterValueOverrides.TryGet(parameterId, out var value)
                     && !contract.IsValid(value))
            {
                // Clear override since it's no longer valid with the new contract
                updatedParameterizedNode = updatedParameterizedNode with
                                           {
                                               ParameterValueOverrides =
                                                   updatedParameterizedNode.ParameterValueOverrides.Remove(parameterId)
                                           };
            }

            // The unit is rebuilt only when the reconciliation actually changed the node.
            if (updatedParameterizedNode != parameterizedNode)
            {
                updatedUnit = updatedUnit with
                              {
                                  Nodes = updatedUnit.Nodes.SetNode(updatedParameterizedNode)
                              };
            }
        }

        return this with
               {
                   NodeValueContractOverrides = overrides,
                   Unit = updatedUnit
               };
    }

    /// <summary>
    /// Copies the selected nodes that still exist, plus only those connections whose two ends are
    /// both selected. SelectedConnectionIds is not consulted, so a selected connection to an
    /// unselected node is left out.
    /// </summary>
    public GraphClipboardData GetGraphClipboardData()
    {
        var selectedNodes = new List<Node>();
        var selectedConnections = new List<Connection>();

        foreach (var nodeId in SelectedNodeIds)
        {
            if (Unit.Nodes.TryGetNode(nodeId, out var node))
            {
                selectedNodes.Add(node);
            }
        }

        foreach (var connection in Unit.Connections)
        {
            if (SelectedNodeIds.Contains(connection.SourceNodeId) &&
                SelectedNodeIds.Contains(connection.TargetNodeId))
            {
                selectedConnections.Add(connection);
            }
        }

        return new GraphClipboardData(selectedNodes.ToImmutableArray(),
                                      selectedConnections.ToImmutableArray());
    }

    /// <summary>
    /// Selects exactly the cut items and deletes them. DeleteSelectedItems also removes connections
    /// attached to the cut nodes and clears the selection. Empty cut data leaves just a deselected
    /// state.
    /// </summary>
    public CompoundUnitDocumentState ClearCutData(GraphClipboardData cutData)
    {
        return DeselectAll()
              .Select(cutData.Nodes.Select(n => n.Id),
                      cutData.Connections.Select(c => c.Id))
              .DeleteSelectedItems();
    }

    /// <summary>
    /// Paste the given graph clipboard data at the specified position in the compound unit.
    /// <remarks>We currently assume that all nodes and connections are owned by the given compound.</remarks>
    /// </summary>
    public CompoundUnitDocumentState Paste(Project project,
                                           Hardware hardware,
                                           GraphClipboardData graphClipboardData,
                                           Point position)
    {
        // Calculate node position offsets
        var leftMostNodeX = graphClipboardData.Nodes.MinBy(n => n.Info.Position.X)?.Info.Position.X ?? 0;
        // The offsets place the top-left corner of the pasted nodes' bounding box at position.
        // Example: nodes at (100, 50) and (160, 80) pasted at (10, 10) land at (10, 10) and (70,
        // 40). The ?? 0 covers an empty clipboard.
        var topMostNodeY  = graphClipboardData.Nodes.MinBy(n => n.Info.Position.Y)?.Info.Position.Y ?? 0;

        // Maps each clipboard node id to its newly allocated id so the connections can be
        // re-pointed. Dictionary.Add throws if the clipboard holds the same node id twice.
        var oldNodeIdToNewNodeIdMap = new Dictionary<NodeId, NodeId>();

        // Add new nodes
        var nodes = Unit.Nodes;
        // The pasted nodes and connections replace the current selection.
        var selectedNodeIds = SelectedNodeIds.Clear();

        foreach (var node in graphClipboardData.Nodes)
        {
            var targetPosX = position.X + node.Info.Position.X - leftMostNodeX;
            var targetPosY = position.Y + node.Info.Position.Y - topMostNodeY;
            var targetPoint = new Point(targetPosX, targetPosY);

            nodes = nodes.AddNew(id =>
            {
                // Parameter input and output nodes are rebuilt from a template with their user
                // name, contract or value type and enabled flag. Every other kind is copied as it
                // is, with a new id, this unit as owner and the shifted position.
                return node switch
                {
                    Node.ParameterInput parameterInput => new NodeTemplate.ParameterInput(parameterInput.Info.UserName,
                        parameterInput.ExternalInput.ValueContract)
                       .Instantiate(id, Unit.Id,
                                    targetPosX, targetPosY,
                                    parameterInput.Info.IsEnabled),
                    Node.ParameterOutput parameterOutput => new NodeTemplate.ParameterOutput(
                            parameterOutput.Info.UserName,
                            parameterOutput.ExternalOutput.ValueType)
                       .Instantiate(
                            id, Unit.Id,
                            targetPosX, targetPosY,
                            parameterOutput.Info.IsEnabled),
                    _ => node with
                         {
                             Id = id,
                             Info = node.Info with
                                    {
                                        OwnerUnitId = Unit.Id,
                                        Position = targetPoint
                                    }
                         }
                };
            }, out var newNode);

            selectedNodeIds = selectedNodeIds.Add(newNode.Id);
            oldNodeIdToNewNodeIdMap.Add(node.Id, newNode.Id);
        }

        // Add new connections
        var unit = Unit with { Nodes = nodes };
        var connections = Unit.Connections;
        var connectionValueTypes = ConnectionValueTypes;
        var selectedConnectionIds = SelectedConnectionIds.Clear();

        foreach (var connection in graphClipboardData.Connections)
        {
            // Connections to nodes that are not part of the original selection are not actually copied.
            if (!oldNodeIdToNewNodeIdMap.TryGetValue(connection.SourceNodeId, out var originalTargetNodeId) ||
                !oldNodeIdToNewNodeIdMap.TryGetValue(connection.TargetNodeId, out var finalNodeId))
            {
                continue;
            }

            // The first out variable above holds the new source node id. Each connector pairs a
            // new node id with the original parameter id.
            var sourceConnectorId = new ConnectorId(originalTargetNodeId, connection.SourceParameterId);
            var targetConnectorId = new ConnectorId(finalNodeId, connection.TargetParameterId);

            // The connection is added and selected even when validation fails. Only the value-type
            // cache skips it.
            connections = connections.AddNew(id => new Connection(id, sourceConnectorId, targetConnectorId), out var newConnection);

            // Validation runs against a unit that already has the pasted nodes but does not yet
            // contain the new connections.
            if (unit.ValidateConnection(project,
                                        hardware,
                                        LinkedNodePath,
                                        sourceConnectorId,
                                        targetConnectorId,
                                        out var valueType))
            {
                connectionValueTypes = connectionValueTypes.Add(newConnection.Id, valueType);
            }

            selectedConnectionIds = selectedConnectionIds.Add(newConnection.Id);
        }

        unit = unit with
               {
                   Connections = connections
               };

        // The property grid shows the first pasted node. The view transform and the per-node maps
        // are carried over unchanged.
        return this with
               {
                   Unit = unit,
                   ConnectionValueTypes = connectionValueTypes,
                   SelectedNodeIds = selectedNodeIds,
                   SelectedConnectionIds = selectedConnectionIds,
                   
                   PropertyGridNodeId = selectedNodeIds.FirstOrDefault()
               };
    }

    /// <summary>
    /// Asks the unit to unwrap a node and, when that changes the graph, selects the nodes the
    /// unwrap introduced. layoutSelection is true only when the unwrap took effect and the original
    /// node was a DotNet node.
    /// </summary>
    public CompoundUnitDocumentState UnwrapNode(Project project, Hardware hardware, NodeId nodeId, out bool layoutSelection)
    {
        layoutSelection = false;
        
        // An unknown node id leaves layoutSelection false and returns the same instance.
        if (!Unit.Nodes.TryGetNode(nodeId, out var originalNode))
        {
            return this;
        }
        
        var newUnit = Unit.UnwrapNode(nodeId, project, LinkedNodePath);

        // If unwrapping produced an equal unit, nothing else is updated.
        if (newUnit == Unit)
        {
            return this;
        }

        layoutSelection = originalNode is Node.DotNet;

        // Every connection gets an entry, and one that fails validation is stored as Unknown
        // rather than left out as in Reload and SetUnit. ToImmutableDictionary throws if two
        // connections share an id.
        var connectionValueTypes = newUnit.Connections
                                          .ToImmutableDictionary(c => c.Id,
                                                                 c => newUnit.ValidateConnection(project,
                                                                                                 hardware,
                                                                                                 LinkedNodePath,
                                                                                                 c.SourceConnectorId,
                                                                                                 c.TargetConnectorId,
                                                                                                 out var valueType)
                                                                          ? valueType
                                                                          : ParameterValueType.Unknown);
        // Only Unit and the value types are replaced here. The per-node maps are carried over, and
        // the selection is reset next.
        var newState = this with
                       {
                           Unit = newUnit,
                           ConnectionValueTypes = connectionValueTypes,
                       };

        // The query is lazy, but its lambda reads this.Unit, which is still the unit before
        // unwrapping. So when Select enumerates it, it yields exactly the nodes that unwrapping
        // added.
        var newNodeIds = newUnit.Nodes
                                .Where(n => !Unit.Nodes.ContainsId(n.Id))
                                .Select(n => n.Id);
        
        // Clearing first makes the new nodes the whole selection. Select then sets the property
        // grid to one of them.
        return newState.DeselectAll()
                       .Select(newNodeIds, []);
    }
}
