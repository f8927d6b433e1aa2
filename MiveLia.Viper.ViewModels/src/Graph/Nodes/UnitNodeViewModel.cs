/*
 * Presents one unit node of the graph to the view as bindable properties, commands and connector
 * lists, each derived from the observable node context and node model. Streams become one-way
 * bindings, and parameter-id lists become view-model lists paired by ParameterId. The two commands
 * dispatch node-id messages, and their enablement follows the same streams as the CanOpen and
 * CanUnwrap properties. Besides the regular connectors, the node keeps lists of invalid ones:
 * parameters that are connected or overridden but no longer defined.
 */
using MiveLia.Viper.ViewModels.Menu;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Node = Drarelix.Viper.Model.Node;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using MiveLia.Viper.ViewModels.Graph.Connectors;

namespace MiveLia.Viper.ViewModels.Graph.Nodes;

public class UnitNodeViewModel : NodeViewModel
{
    private readonly IReactiveOneWayBinding<UnitId> unitId;
    private readonly IReactiveOneWayBinding<UnitType?> unitType;
    private readonly IReactiveOneWayBinding<NodeStyle> nodeStyle;
    private readonly IReactiveOneWayBinding<bool> canOpen;
    private readonly IReactiveOneWayBinding<bool> canUnwrap;

    public UnitNodeViewModel(NodeId id,
        IObservable<NodeContext> nodeContext,
        IObservable<Node.Unit> node,
        IObservable<IImmutableList<ParameterId>> inputParameterIds,
        IObservable<IImmutableList<ParameterId>> outputParameterIds,
        Func<ParameterId, InputConnectorViewModel> createInputConnector,
        Func<ParameterId, OutputConnectorViewModel> createOutputConnector,
        Action<Message> dispatch) : base(id, nodeContext, dispatch)
    {
        var unitContext = nodeContext.SelectNotNullDistinct(c => c.Unit);
        unitId = CreateOneWayBinding(node.Select(n => n.UnitId), nameof(UnitId));
        unitType = CreateOneWayBinding(unitContext.Select(u => u?.Type), nameof(UnitType));
        nodeStyle = CreateOneWayBinding(unitContext.Select(u => u?.Info.Style), nameof(NodeStyle));

        // One observable feeds both the CanOpen property and the command's enablement, so the two
        // always agree.
        IObservable<bool> canOpenMethodCanExecute = nodeContext.Select(c => c.CanOpen);
        canOpen = CreateOneWayBinding(canOpenMethodCanExecute, nameof(CanOpen));
        OpenNodeCommand = BindCommand(() => dispatch(new Message.OpenGraphNode(id)),
            canOpenMethodCanExecute);

        // Unwrapping is enabled only while the unit's type is Compound.
        IObservable<bool> canUnwrapMethodCanExecute = unitContext.Select(u => u.Type == Drarelix.Viper.Model.UnitType.Compound);
        canUnwrap = CreateOneWayBinding(canUnwrapMethodCanExecute, nameof(CanUnwrap));
        UnwrapNodeCommand = BindCommand(() => dispatch(new Message.UnwrapNode(id)),
            canUnwrapMethodCanExecute);

        // The predicate pairs an existing connector view model with a parameter id through its
        // ParameterId.
        InputConnectors = BindListAsViewModels(
            inputParameterIds, createInputConnector, (vm, p) => vm.Id.ParameterId == p);

        // Both the invalid-input list and the invalid-override filter below read this stream.
        IObservable<IImmutableList<ParameterId>> connectedInputParameterIdsShared =
            nodeContext.SelectDistinct(c => c.ConnectedInputParameterIds);
        // Invalid inputs are connected parameters that are missing from the current input list.
        // For example, inputs [a, b] with connections on [b, c] leave only c here.
        InvalidInputConnectors = BindListAsViewModels(
            connectedInputParameterIdsShared,
                createInputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(inputParameterIds,
                (validParameterIds, vm) =>
                    !validParameterIds.Contains(vm.Id.ParameterId));
        // An override is invalid when its parameter is unconnected and the unit does not define
        // it. When Unit is null, every unconnected override counts. For example, overrides [a, d]
        // with d connected and a not defined leave a.
        InvalidValueOverrides = BindListAsViewModels(
                node.SelectDistinct(n => n.ParameterValueOverrides.Ids),
                createInputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(connectedInputParameterIdsShared, (connnectedIds, vm) => !connnectedIds.Contains(vm.Id.ParameterId))
            .Filter(nodeContext.SelectDistinct(c => c.Unit), (u, vm) => u == null || !u.ParameterExists(vm.Id.ParameterId));

        OutputConnectors = BindListAsViewModels(
            outputParameterIds, createOutputConnector, (vm, p) => vm.Id.ParameterId == p);
        IObservable<IImmutableList<ParameterId>> connectedOutputParameterIdsShared =
            nodeContext.SelectDistinct(c => c.ConnectedOutputParameterIds);
        // This mirrors the invalid-input rule for outputs: parameters that are connected but no
        // longer in the output list.
        InvalidOutputConnectors = BindListAsViewModels(
                connectedOutputParameterIdsShared,
                createOutputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(outputParameterIds,
                (validParameterIds, vm) =>
                    !validParameterIds.Contains(vm.Id.ParameterId));

        // Menu items come from the unit's UI events and are paired with existing view models
        // through Tag. An item whose command has no CanExecuteMethodName is always enabled.
        // Otherwise it is enabled only while the context's ExecutableUiCommands contains that
        // command.
        UnitContextMenuItems = BindListAsViewModels(
            unitContext.SelectNotNullDistinct(u => u?.Info.UiEvents?.NodeContextMenuItems),
            item => new ReactiveCommandMenuItemViewModel(
                Observable.Return(item.DisplayName), null, null,
                onExecute: () => dispatch(new Message.ExecuteNodeContextMenuCommand(id, item.Command)),
                canExecute: item.Command.CanExecuteMethodName != null
                    ? nodeContext.Select(c => c.ExecutableUiCommands.Contains(item.Command))
                    : Observable.Return(true)),
            (vm, item) => vm.Tag == item);
    }

    public UnitId UnitId => unitId.Value;
    public UnitType? UnitType => unitType.Value;
    public NodeStyle NodeStyle => nodeStyle.Value;
    public IReactiveList<MenuItemViewModelBase> UnitContextMenuItems { get; }
    public bool CanOpen => canOpen.Value;
    public bool CanUnwrap => canUnwrap.Value;
    public ICommand OpenNodeCommand { get; }
    public ICommand UnwrapNodeCommand { get; }
    public IReactiveList<InputConnectorViewModel> InputConnectors { get; }
    public IEnumerable<InputConnectorViewModel> InvalidInputConnectors { get; }
    public IEnumerable<InputConnectorViewModel> InvalidValueOverrides { get; }
    public IReactiveList<OutputConnectorViewModel> OutputConnectors { get; }
    public IEnumerable<OutputConnectorViewModel> InvalidOutputConnectors { get; }

    /// <summary>
    /// The cast makes Concat work over the common connector interface. The result lists inputs,
    /// outputs, invalid inputs, invalid overrides and invalid outputs, in that order, so callers
    /// also reach the connectors that are shown only as invalid.
    /// </summary>
    public override IEnumerable<IConnectorViewModel> GetAllConnectors()
    {
        return ((IEnumerable<IConnectorViewModel>)InputConnectors)
            .Concat(OutputConnectors)
            .Concat(InvalidInputConnectors)
            .Concat(InvalidValueOverrides)
            .Concat(InvalidOutputConnectors);
    }
}
