/*
 * Shows an input-parameter node of the graph as a view model. Its value type and its one output
 * connector follow the latest Node.ParameterInput that the node stream emits. The constructor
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
    /// View model representing an input parameter in a model graph.
    /// </summary>
    public class ParameterInputNodeViewModel : NodeViewModel
    {
        private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;

        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> _outputConnector;

        public ParameterInputNodeViewModel(NodeId id,
                                           IObservable<NodeContext> nodeContext,
                                           IObservable<Node.ParameterInput> node,
                                           Func<ParameterId, OutputConnectorViewModel> createOutputConnector,
                                           Action<Message> dispatch) : base(id, nodeContext, dispatch)
        {
            // Each emitted node gives its Output.ValueType, and nameof keeps the binding tied to
            // the ValueType property it backs.
            _valueType = CreateOneWayBinding(node.Select(n => n.Output.ValueType),
                                             nameof(ValueType));

            // Only the output parameter id is observed. The factory builds a connector from an id,
            // and the predicate matches a connector whose Id.ParameterId equals the emitted id.
            _outputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Output.Id),
                                                              createOutputConnector,
                                                              (vm, p) => vm.Id.ParameterId == p,
                                                              nameof(OutputConnector));
        }

        public ParameterValueType ValueType => _valueType.Value;

        public OutputConnectorViewModel OutputConnector => _outputConnector.Value;

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Input parameter node shouldn't have any input connectors,
            // so we only need to return the output.
            yield return OutputConnector;
        }
    }
}
