/*
 * Exposes a DotNet graph node to the view: its input and output connectors, the value overrides
 * whose parameter is no longer an input, an open command and an Unwrap Node menu item. The
 * connector lists follow the node stream and the open state follows the context stream. User
 * actions leave this class only as messages sent through dispatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using MiveLia.Viper.ViewModels.Menu;
using Brirotra.GraphView.Api;
using Prism.Commands;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    public class DotNetNodeViewModel : NodeViewModel
    {
        public DotNetNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<DotNet> node, Func<ParameterId, InputConnectorViewModel> createInputConnector, Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            // True only when a link context exists and its generated units contain this node; a
            // null LinkContext yields null, which the == true comparison turns into false.
            var canOpen = nodeContext.Select(u => u.LinkContext?.GeneratedUnits.ContainsKey(id) == true);
            canOpenBinding = CreateOneWayBinding(canOpen, nameof(CanOpen));
            OpenNodeCommand = BindCommand(() => dispatch(new Message.OpenGraphNode(id)), null, true);
            var inputParameterIds = node.SelectDistinct(n => n.Inputs.Ids);
            InputConnectors = BindListAsViewModels(inputParameterIds, createInputConnector, (vm, p) => vm.Id.ParameterId == p);
            // Keeps only overrides whose parameter is not among the current input ids; e.g. inputs
            // {a, b} with overrides {b, c} leave only the connector for c.
            InvalidValueOverrides = ((IReactiveCollectionView<InputConnectorViewModel>)BindListAsViewModels(node.SelectDistinct(n => n.ParameterValueOverrides.Ids), createInputConnector, (vm, p) => vm.Id.ParameterId == p)).Filter<InputConnectorViewModel, System.Collections.Immutable.IImmutableList<ParameterId>>(inputParameterIds, (validParameterIds, vm) => !validParameterIds.Contains(vm.Id.ParameterId));
            OutputConnectors = BindListAsViewModels(node.SelectDistinct(n => n.Outputs.Ids), createOutputConnector, (vm, p) => vm.Id.ParameterId == p);
            var builder = new MenuBuilder(AddChildViewModel);
            // Is given the same canOpen stream that drives CanOpen.
            builder.AddCommandItem("Unwrap Node", () => dispatch(new Message.UnwrapNode(id)), canOpen);
            DotNetNodeContextMenuItems = builder.Items;
        }

        public bool CanOpen => canOpenBinding.Value;
        private readonly IReactiveOneWayBinding<bool> canOpenBinding;

        public System.Windows.Input.ICommand OpenNodeCommand { get; }

        public IEnumerable<MenuItemViewModelBase> DotNetNodeContextMenuItems { get; }

        public IEnumerable<InputConnectorViewModel> InputConnectors { get; }

        public IEnumerable<InputConnectorViewModel> InvalidValueOverrides { get; }

        public IEnumerable<OutputConnectorViewModel> OutputConnectors { get; }

        /// <summary>
        /// InvalidValueOverrides are left out, so only the bound input and output lists are
        /// returned.
        /// </summary>
        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            return InputConnectors.Concat<IConnectorViewModel>(OutputConnectors);
        }
    }
}
