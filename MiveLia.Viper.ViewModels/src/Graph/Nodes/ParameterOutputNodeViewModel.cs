/*
 * Shows an output-parameter node of the graph as a view model. Its value type and its one input
 * connector follow the latest Node.ParameterOutput that the node stream emits. The constructor
 * turns that stream into two one-way bindings, and the properties and GetAllConnectors read those
 * bindings' current values.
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
    /// View model representing an output parameter in a model graph.
    /// </summary>
    public class ParameterOutputNodeViewModel : NodeViewModel
    {
        private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;

        private readonly IReactiveOneWayBinding<InputConnectorViewModel> _inputConnector;

        public ParameterOutputNodeViewModel(NodeId id,
                                            IObservable<NodeContext> nodeContext,
                                            IObservable<Node.ParameterOutput> node,
                                            Func<ParameterId, InputConnectorViewModel> createInputConnector,
                                            Action<Message> dispatch) : base(id, nodeContext, dispatch)
        {
            // Each emitted node gives its Input.ValueType, and nameof keeps the binding tied to
            // the ValueType property it backs.
            _valueType = CreateOneWayBinding(node.Select(n => n.Input.ValueType),
                                             nameof(ValueType));

            // Only the input parameter id is observed. The factory builds a connector from an id,
            // and the predicate matches a connector whose Id.ParameterId equals the emitted id.
            _inputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Input.Id),
                                                             createInputConnector,
                                                             (vm, p) => vm.Id.ParameterId == p,
                                                             nameof(InputConnector));
        }

        public ParameterValueType ValueType => _valueType.Value;

        public InputConnectorViewModel InputConnector => _inputConnector.Value;

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Output parameter node shouldn't have any output connectors,
            // so we only need to return the input.
            yield return InputConnector;
        }
    }
}
