/*
 * Builds the view model for a device node in the graph, turning observable parameter id lists into
 * lists of connector view models. The config input, stream input and stream output lists come
 * straight from their declared id streams. The invalid lists start from connected or overridden
 * ids and are narrowed by predicates that test whether an id is absent from the declared lists.
 * Every list uses the injected factories and matches connectors to ids by ParameterId.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using static GalnoZo.Embryo.Core.ObservableExtensions;

namespace MiveLia.Viper.ViewModels.Graph.Nodes;

public class DeviceNodeViewModel : NodeViewModel
{
    public DeviceNodeViewModel(
        NodeId id,
        IObservable<NodeContext> nodeContext,
        IObservable<Node.Device> node,
        IObservable<IImmutableList<ParameterId>> configInputParameterIds,
        IObservable<IImmutableList<ParameterId>> streamInputParameterIds,
        IObservable<IImmutableList<ParameterId>> streamOutputParameterIds,
        Func<ParameterId, InputConnectorViewModel> createInputConnector,
        Func<ParameterId, OutputConnectorViewModel> createOutputConnector,
        Action<Message> dispatch)
        : base(id, nodeContext, dispatch)
    {
        ConfigInputConnectors = BindListAsViewModels(configInputParameterIds, createInputConnector, (vm, p) => vm.Id.ParameterId == p);

        // Kept in a variable because both the invalid-input and invalid-override lists below
        // depend on it.
        var connectedInputParameterIds = nodeContext.SelectDistinct(c => c.ConnectedInputParameterIds);

        StreamInputConnectors = BindListAsViewModels(streamInputParameterIds, createInputConnector, (vm, p) => vm.Id.ParameterId == p);

        // Both predicates must hold, so only connected ids missing from both declared input lists
        // pass. Example: connected {a,b,c}, config {a} and stream {b} leave only c.
        InvalidInputConnectors = BindListAsViewModels(connectedInputParameterIds, createInputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(
                configInputParameterIds,
                (validIds, vm) => !validIds.Contains(vm.Id.ParameterId))
            .Filter(
                streamInputParameterIds,
                (validIds, vm) => !validIds.Contains(vm.Id.ParameterId));

        // Stream input ids are not excluded here, so an override on an unconnected stream input
        // still passes. Example: overrides {x,y} and connected {x} with no config ids leave y.
        InvalidValueOverrides = BindListAsViewModels(node.SelectDistinct(n => n.ParameterValueOverrides.Ids), createInputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(
                connectedInputParameterIds,
                (connectedIds, vm) => !connectedIds.Contains(vm.Id.ParameterId))
            .Filter(
                configInputParameterIds,
                (validIds, vm) => !validIds.Contains(vm.Id.ParameterId));

        StreamOutputConnectors = BindListAsViewModels(streamOutputParameterIds, createOutputConnector, (vm, p) => vm.Id.ParameterId == p);

        // A connected output passes only when its id is not among the declared stream output ids.
        InvalidOutputConnectors = BindListAsViewModels(nodeContext.SelectDistinct(c => c.ConnectedOutputParameterIds), createOutputConnector, (vm, p) => vm.Id.ParameterId == p)
            .Filter(
                streamOutputParameterIds,
                (validIds, vm) => !validIds.Contains(vm.Id.ParameterId));
    }

    public IEnumerable<InputConnectorViewModel> ConfigInputConnectors { get; }

    public IEnumerable<InputConnectorViewModel> StreamInputConnectors { get; }

    public IEnumerable<InputConnectorViewModel> InvalidInputConnectors { get; }

    public IEnumerable<InputConnectorViewModel> InvalidValueOverrides { get; }

    public IEnumerable<OutputConnectorViewModel> StreamOutputConnectors { get; }

    public IEnumerable<OutputConnectorViewModel> InvalidOutputConnectors { get; }

    /// <summary>
    /// OfType gives the first sequence the IConnectorViewModel element type that the later Concat
    /// calls need. The result runs through config inputs, stream inputs, invalid inputs, invalid
    /// overrides, stream outputs and invalid outputs, in that order.
    /// </summary>
    public override IEnumerable<IConnectorViewModel> GetAllConnectors()
    {
        return
            ConfigInputConnectors.OfType<IConnectorViewModel>()
                .Concat(StreamInputConnectors)
                .Concat(InvalidInputConnectors)
                .Concat(InvalidValueOverrides)
                .Concat(StreamOutputConnectors)
                .Concat(InvalidOutputConnectors);
    }
}
