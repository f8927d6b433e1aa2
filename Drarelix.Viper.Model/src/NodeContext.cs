/*
 * Bundles what a node view needs (the node, its project and hardware, selection and read-only
 * flags, override maps and the editor state of the enclosing compound unit) into one immutable
 * record, and derives from it what the node and the current selection allow. Parameter values
 * resolve in layers: an explicit value override wins, and otherwise the contract's default
 * applies, where the contract itself may be overridden per parameter. Selection queries read State
 * rather than this node's own IsSelected flag.
 */
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model;

public record NodeContext(
    Project Project,
    HardwareDevices.Hardware Hardware,
    Node Node,
    bool IsSelected,
    bool IsReadOnly,
    bool ShowDefaultConnectors,
    Unit? Unit,
    string? UnitDisplayName,
    string? UnitDescription,
    Device? Device,
    NodeNotification? Notification,
    EntityCollection<ParameterId, object?> ParameterValueOverrides,
    IImmutableDictionary<ParameterId, ParameterValueContract> ValueContractOverrides,
    IImmutableList<ParameterId> ConnectedInputParameterIds,
    IImmutableList<ParameterId> ConnectedOutputParameterIds,
    IImmutableSet<UiCommand> ExecutableUiCommands,
    LinkContext? LinkContext,
    CompoundUnitDocumentState State)
{
    /// <summary>
    /// A node opens if its unit declares an open command, is a compound unit, or is a function unit
    /// defined in this project; a null Unit makes all three false.
    /// </summary>
    public bool CanOpen => Unit?.Info.UiEvents?.OpenNodeCommand is not null
                        || Unit is Unit.Compound
                        || (Unit is Unit.Function && Project.ProjectUnits.ContainsKey(Unit.Id));

    /// <summary>
    /// A per-parameter contract override takes precedence over the contract declared on the
    /// parameter itself.
    /// </summary>
    public ParameterValueContract GetContract(InputParameter inputParameter)
        => ValueContractOverrides.GetValueOrDefault(inputParameter.Id) ?? inputParameter.ValueContract;

    /// <summary>
    /// Yields null when the effective contract is not a T, rather than throwing.
    /// </summary>
    public T? GetContract<T>(InputParameter inputParameter)
        where T : ParameterValueContract
        => GetContract(inputParameter) as T;

    public T? GetConnectorValue<T>(InputParameter inputParameter)
    {
        // An override counts only if it is a T; an override of another type falls through to the
        // contract default.
        if (ParameterValueOverrides.TryGet(inputParameter.Id, out var overriddenValue) && overriddenValue is T t)
            return t;

        // Returns default(T) when the contract default is absent or of another type.
        return GetContract(inputParameter).GetDefaultValue() is T t2 ? t2 : default;
    }

    /// <summary>
    /// With a link context, its linked node path is passed so the lookup can resolve through the
    /// link; input lookups also need the hardware, output lookups do not.
    /// </summary>
    public InputParameter? FindInput(ParameterId id) => Node.FindInput(id, Project, Hardware, LinkContext?.LinkedNodePath);
    public OutputParameter? FindOutput(ParameterId id) => Node.FindOutput(id, Project, LinkContext?.LinkedNodePath);


    public bool HasSelectedNodes => State.SelectedNodeIds.Any();
    public bool HasSelectedConnections => State.SelectedConnectionIds.Any();

    public bool CanShowConnectors => HasSelectedNodes;
    public bool CanHideConnectors => HasSelectedNodes;
    /// <summary>
    /// Selected ids that no longer resolve to a node in the unit are dropped by OfType.
    /// </summary>
    public IEnumerable<Node> SelectedNodes =>
        State.SelectedNodeIds.Select(State.Unit.Nodes.FindNode<Node>).OfType<Node>();
    /// <summary>
    /// The explicit comparison with false means a node counts as disabled only when IsEnabled is
    /// exactly false.
    /// </summary>
    public bool CanEnableNodes => !IsReadOnly && SelectedNodes.Any(n => n.Info.IsEnabled == false);
    /// <summary>
    /// Parameter input and output nodes are excluded, so a selection made only of them leaves this
    /// false.
    /// </summary>
    public bool CanDisableNodes => !IsReadOnly && SelectedNodes.Any(n => n.Info.IsEnabled != false && n is not Node.ParameterInput && n is not Node.ParameterOutput);

    /// <summary>
    /// Deletion needs a writable document and at least one selected node or connection.
    /// </summary>
    public bool CanDelete => !IsReadOnly && (HasSelectedNodes || HasSelectedConnections);

    public bool CanCopy => HasSelectedNodes;

    /// <summary>
    /// Checks if any of the selected nodes have any value overrides that are not valid
    /// </summary>
    public bool HasInvalidValueOverrides => SelectedNodes.Any(node => node switch
    {
        Node.Unit unitNode => Project.FindUnit(unitNode.UnitId) switch
        {
            Unit.Compound { } compoundUnit => !unitNode.ParameterValueOverrides
                .Ids
                .All(id => compoundUnit.Nodes.InputParameters.Entities.ContainsKey(id)),
            Unit.Function { } functionUnit => !unitNode.ParameterValueOverrides
                .Ids
                .All(id => functionUnit
                    .Parameters
                    .Any(p => p.Info.Name == id.Name)),
            _ => false
        },
        Node.DotNet dotNetNode => !dotNetNode.ParameterValueOverrides
            .Ids
            .All(id => dotNetNode.Inputs.Entities.ContainsKey(id)),
        Node.Device { BoardId: var boardId, DeviceId: var deviceId } deviceNode when Hardware.FindDevice(boardId, deviceId) is { } board => !deviceNode.ParameterValueOverrides
            .Ids
            .All(id => board.Inputs.Entities.ContainsKey(id)),
        Node.Device { BoardName: { } boardName, DeviceId: var deviceId } deviceNode when Hardware.FindDevice(boardName, deviceId) is { } board => !deviceNode.ParameterValueOverrides
            .Ids
            .All(id => board.Inputs.Entities.ContainsKey(id)),
        Node.Device deviceNode => deviceNode.ParameterValueOverrides.Count > 0,
        _ => false
    });
}
