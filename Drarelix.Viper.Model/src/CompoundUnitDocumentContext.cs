/*
 * Builds a NodeContext for one node of the document's unit by combining the project, the editor
 * state, the optional link results, user settings and the hardware catalog. GetNodeContext finds
 * the node, then chooses its display name and description by node kind, letting a matched hardware
 * device replace them. It also collects parameter overrides, picks at most one link notification,
 * and reads selection, connections, connector visibility and commands from the state. The two
 * properties read the unit's context tree from the project's link results and report whether any
 * context information exists. Nothing is cached, so each call reflects the record's current
 * values.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace Drarelix.Viper.Model;

/// <summary>
/// Info needed to produce information about Nodes in a Compound Unit Document.
/// </summary>
public record CompoundUnitDocumentContext(Project Project, CompoundUnitDocumentState State, LinkContext? LinkContext, UserSettings UserSettings, Hardware Hardware)
{
    /// <summary>
    /// Returns null when the id is not among the unit's nodes; otherwise each argument of the
    /// result is filled, with empty collections or nulls where the node or state has nothing to
    /// offer.
    /// </summary>
    public NodeContext? GetNodeContext(NodeId nodeId)
    {
        if (!State.Unit.Nodes.TryGetNode(nodeId, out var node)) return null;

        var isNodeSelected = State.SelectedNodeIds.Contains(nodeId);
        var isReadonly = State.IsReadOnly;

        Unit? nestedUnit;
        string? unitDisplayName;
        string? unitDescription;

        // Only a Unit node resolves a nested unit, and its name and description are looked up in
        // the project by unit id. The other listed kinds carry their own name, with Kernel and
        // LabelList having no description, and any unlisted kind gets nulls.
        if (node is Node.Unit unitNode)
        {
            nestedUnit = Project.FindUnit(unitNode.UnitId);
            unitDisplayName = Project.GetUnitDisplayName(unitNode.UnitId);
            unitDescription = Project.GetUnitDescription(unitNode.UnitId);
        }
        else if (node is Node.ApiInput apiInputNode)
        {
            nestedUnit = null;
            unitDisplayName = apiInputNode.UnitName;
            unitDescription = apiInputNode.UnitDescription;
        }
        else if (node is Node.ApiOutput apiOutputNode)
        {
            nestedUnit = null;
            unitDisplayName = apiOutputNode.UnitName;
            unitDescription = apiOutputNode.UnitDescription;
        }
        else if (node is Node.Assert assertNode)
        {
            nestedUnit = null;
            unitDisplayName = assertNode.UnitName;
            unitDescription = assertNode.UnitDescription;
        }
        else if (node is Node.DotNet dotNetNode)
        {
            nestedUnit = null;
            unitDisplayName = dotNetNode.UnitName;
            unitDescription = dotNetNode.UnitDescription;
        }
        else if (node is Node.Expression expressionNode)
        {
            nestedUnit = null;
            unitDisplayName = expressionNode.UnitName;
            unitDescription = expressionNode.UnitDescription;
        }
        else if (node is Node.Kernel kernelNode)
        {
            nestedUnit = null;
            unitDisplayName = kernelNode.UnitName;
            unitDescription = null;
        }
        else if (node is Node.LabelList labelListNode)
        {
            nestedUnit = null;
            unitDisplayName = labelListNode.UnitName;
            unitDescription = null;
        }
        else if (node is Node.Constant constantNode)
        {
            nestedUnit = null;
            unitDisplayName = constantNode.UnitName;
            unitDescription = constantNode.UnitDescription;
        }
        else if (node is Node.ParameterInput parameterInput)
        {
            nestedUnit = null;
            unitDisplayName = parameterInput.UnitName;
            unitDescription = parameterInput.UnitDescription;
        }
        else if (node is Node.ParameterOutput parameterOutput)
        {
            nestedUnit = null;
            unitDisplayName = parameterOutput.UnitName;
            unitDescription = parameterOutput.UnitDescription;
        }
        else
        {
            nestedUnit = null;
            unitDisplayName = null;
            unitDescription = null;
        }

        Device? hardwareDevice;

        // When the device node has a board name, the lookup by board id runs first and the board
        // name is tried only if that finds nothing; without a board name only the board id is
        // used. A node that is not a device gets no device.
        hardwareDevice = node is Node.Device deviceNode ?
            deviceNode.BoardName is not null ?
                Hardware
                    .FindDevice(deviceNode.BoardId, deviceNode.DeviceId)
                    ?? Hardware.FindDevice(deviceNode.BoardName, deviceNode.DeviceId)
                : Hardware.FindDevice(deviceNode.BoardId, deviceNode.DeviceId)
            : null;

        // A found device replaces the name and description chosen above, even when those were
        // already set.
        if (hardwareDevice is not null)
        {
            unitDisplayName = hardwareDevice.Name;
            unitDescription = hardwareDevice.Description;
        }

        EntityCollection<ParameterId, object> parameterValueOverrides;
        // The first matching branch wins. A Constant reaching its branch exposes its value as a
        // single override keyed by its output parameter id, so a constant holding 5 yields one
        // entry mapping that output id to 5.
        if (node is Node.ParameterizedNode parameterizedNode)
        {
            parameterValueOverrides = parameterizedNode.ParameterValueOverrides;
        }
        else if (node is Node.Constant constNode)
        {
            parameterValueOverrides = EntityCollection<ParameterId, object>.Empty.Add(constNode.Output.Id, constNode.Value);
        }
        else
        {
            parameterValueOverrides = EntityCollection<ParameterId, object>.Empty;
        }

        // Only one notification is kept, with precedence error, then warning, then note. With no
        // LinkContext each comparison is null == true, which is false, so the result is null.
        NodeNotification? nodeNotification =
            LinkContext?.Errors.TryGet(nodeId, out var error) == true
            ? new NodeNotification(error.Message, NotificationMessageType.Error)
            :
                LinkContext?.WarningMessages.TryGet(nodeId, out var warningMessage) == true
                ? new NodeNotification(warningMessage, NotificationMessageType.Warning)
                :
                    LinkContext?.NoteMessages.TryGet(nodeId, out var noteMessage) == true
                    ? new NodeNotification(noteMessage, NotificationMessageType.Note)
                    : null;

        // A node with no recorded contract overrides gets an empty dictionary rather than null.
        var valueContractOverrides =
            State.NodeValueContractOverrides.GetValueOrDefault(nodeId, ImmutableDictionary<ParameterId, ParameterValueContract>.Empty);

        // Inputs are the parameters of connections that target this node; outputs are those of
        // connections that have it as their source.
        var connectedInputParameterIds = State.Unit.Connections.GetConnectedParameterIdsByTarget(nodeId);
        var connectedOutputParameterIds = State.Unit.Connections.GetConnectedParameterIdsBySource(nodeId);

        // A per-node entry in the state takes precedence over the user-wide ShowDefaultConnectors
        // setting.
        var defaultConnectorOverrides = State.ShowDefaultValueConnectorOverrides.TryGetValue(nodeId, out var showOverride)
            ? showOverride
            : UserSettings.ShowDefaultConnectors;

        // A node with no executable commands gets an empty set, so the context menu has no items.
        var contextMenuItems = State.ExecutableNodeUiCommands.GetValueOrDefault(nodeId,
            ImmutableHashSet<UiCommand>.Empty);

        return new NodeContext(Project, Hardware, node,
            isNodeSelected, isReadonly, defaultConnectorOverrides,
            nestedUnit, unitDisplayName, unitDescription,
            hardwareDevice, nodeNotification, parameterValueOverrides,
            valueContractOverrides,
            connectedInputParameterIds,
            connectedOutputParameterIds, contextMenuItems, LinkContext,
            State);
    }

    /// <summary>
    /// Gets the Unit node context tree, if available. May return null if the link context or the unit nodes have not been
    /// resolved into node paths.
    /// </summary>
    public ContextTree? UnitContextTree =>
        Project.LinkResults?.UnitNodeContextTrees.GetValueOrDefault(State.Unit.Id);

    /// <summary>
    /// Returns true if the unit has any context information.
    /// </summary>
    public bool UnitHasContext =>
        LinkContext is not null
        || UnitContextTree?.Items is { Count: > 0 };
}
