/*
 * Exposes an expression node to the view: its declared input connectors, its single output
 * connector, and connectors for inputs the context reports as connected but the node no longer
 * declares. All three come from the node and context streams, with connector view models made by
 * the supplied factories.
 */
using System;
using System.Collections;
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
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    public class ExpressionNodeViewModel : NodeViewModel
    {
        public ExpressionNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Expression> node, Func<ParameterId, InputConnectorViewModel> createInputConnector, Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            var inputParameters = node.Select(n => n.Inputs.Ids);
            
            InputConnectors = BindListAsViewModels(node.Select(n => n.Inputs.Ids), createInputConnector, (vm, p) => vm.Id.ParameterId == p);
            // Connected input ids from the context, minus those in the node's current inputs; e.g.
            // connected {x, y} with inputs {x} leaves only the connector for y.
            InvalidInputConnectors = ((IReactiveCollectionView<InputConnectorViewModel>)BindListAsViewModels(nodeContext.SelectDistinct(c => c.ConnectedInputParameterIds), createInputConnector, (vm, p) => vm.Id.ParameterId == p)).Filter<InputConnectorViewModel, System.Collections.Immutable.IImmutableList<ParameterId>>(inputParameters, (validParameterIds, vm) => !validParameterIds.Contains(vm.Id.ParameterId));
            // The node has one output, so it is bound as a single view model rather than as a
            // list.
            outputConnectorBinding = CreateOneWayAsViewModelBinding(node.Select(n => n.Output.Id), createOutputConnector, (vm, p) => vm.Id.ParameterId == p, nameof(OutputConnector));
        }

        public IEnumerable<InputConnectorViewModel> InputConnectors { get; }
        public IEnumerable<InputConnectorViewModel> InvalidInputConnectors { get; }
        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> outputConnectorBinding;
        public OutputConnectorViewModel OutputConnector => outputConnectorBinding.Value;

        /// <summary>
        /// Unlike the DotNet node, the invalid connectors are included here, followed by the one
        /// output connector.
        /// </summary>
        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            return InputConnectors.Concat(InvalidInputConnectors).Append<IConnectorViewModel>(OutputConnector);
        }
    }
}
