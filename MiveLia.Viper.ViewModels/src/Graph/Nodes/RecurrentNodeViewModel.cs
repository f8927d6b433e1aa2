/*
 * Shows a Recurrent node of the graph as a view model with four connectors: a main input and
 * output, and a kernel input and output. Each connector comes from the latest Node.Recurrent that
 * the node stream emits. The constructor builds one id-keyed binding per connector from the same
 * stream, and the properties and GetAllConnectors read those bindings' current values.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    /// <summary>
    /// View model representing a Recurrent node in a model graph.
    /// </summary>
    public class RecurrentNodeViewModel : NodeViewModel
    {
        /// <summary>
        /// Backs InputConnector and is rebuilt from the Input parameter id of each emitted node.
        /// </summary>
        private readonly IReactiveOneWayBinding<InputConnectorViewModel> _inputConnector;

        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> _outputConnector;

        /// <summary>
        /// Backs KernelInputConnector. It takes its id from KernelInput but uses the same input
        /// factory as the main input, so the two connectors differ only by ParameterId.
        /// </summary>
        private readonly IReactiveOneWayBinding<InputConnectorViewModel> _kernelInputConnector;

        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> _kernelOutputConnector;
        
        public RecurrentNodeViewModel(NodeId id,
									  IObservable<NodeContext> nodeContext,
			                          IObservable<Node.Recurrent> node,
			                          Func<ParameterId, InputConnectorViewModel> createInputConnector,
			                          Func<ParameterId, OutputConnectorViewModel> createOutputConnector,
                                      Action<Message> dispatch) : base(id, nodeContext, dispatch)
        {
            // Each binding observes one parameter id. The factory builds a connector from that id,
            // and the predicate matches a connector whose Id.ParameterId equals the emitted id.
            _inputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Input.Id),
                                                             createInputConnector,
                                                             (vm, p) => vm.Id.ParameterId == p,
                                                             nameof(InputConnector));

            _outputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Output.Id),
                                                              createOutputConnector,
                                                              (vm, p) => vm.Id.ParameterId == p,
                                                              nameof(OutputConnector));

            // The kernel bindings reuse createInputConnector and createOutputConnector, so callers
            // supply only two factories for all four connectors.
            _kernelInputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.KernelInput.Id),
                                                             createInputConnector,
                                                             (vm, p) => vm.Id.ParameterId == p,
                                                             nameof(KernelInputConnector));

            // nameof(KernelOutputConnector) names the property this binding backs. Passing another
            // connector's name here would tie the binding to the wrong property.
            _kernelOutputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.KernelOutput.Id),
                                                              createOutputConnector,
                                                              (vm, p) => vm.Id.ParameterId == p,
                                                              nameof(KernelOutputConnector));

        }

        public InputConnectorViewModel InputConnector => _inputConnector.Value;
        
        public OutputConnectorViewModel OutputConnector => _outputConnector.Value;

        public InputConnectorViewModel KernelInputConnector => _kernelInputConnector.Value;

        public OutputConnectorViewModel KernelOutputConnector => _kernelOutputConnector.Value;

        /// <summary>
        /// Yields all four connectors lazily in the fixed order main input, main output, kernel
        /// input, kernel output.
        /// </summary>
        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Each yield reads the binding's Value at enumeration time, so the results reflect the
            // node's parameter ids at that moment.
            yield return InputConnector;
            yield return OutputConnector;
            yield return KernelInputConnector;
            yield return KernelOutputConnector;
        }
    }
}
