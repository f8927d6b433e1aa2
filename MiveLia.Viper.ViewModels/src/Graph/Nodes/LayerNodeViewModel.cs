/*
 * Presents a layer node with one input and one output connector. Each connector property reads a
 * one-way binding that follows a parameter id from the node stream, builds view models with the
 * supplied factory and matches them to ids by ParameterId. Node-wide state such as position and
 * selection comes from the base class.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Connectors;

namespace MiveLia.Viper.ViewModels.Graph.Nodes {
    public class LayerNodeViewModel : NodeViewModel {
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<InputConnectorViewModel> inputConnector;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<OutputConnectorViewModel> outputConnector;

        public LayerNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.Layer> node, Func<ParameterId, InputConnectorViewModel> createInputConnector, Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch) {
            // The string matches the name of the property below that reads this binding.
            inputConnector = CreateOneWayAsViewModelBinding(node.Select((Node.Layer n) => n.Input.Id), createInputConnector, delegate(InputConnectorViewModel vm, ParameterId p) {
                return vm.Id.ParameterId == p;
            }, "InputConnector");
            outputConnector = CreateOneWayAsViewModelBinding(node.Select((Node.Layer n) => n.Output.Id), createOutputConnector, delegate(OutputConnectorViewModel vm, ParameterId p) {
                return vm.Id.ParameterId == p;
            }, "OutputConnector");
        }

        public InputConnectorViewModel InputConnector {
            get {
                return inputConnector.Value;
            }
        }

        public OutputConnectorViewModel OutputConnector {
            get {
                return outputConnector.Value;
            }
        }

        /// <summary>
        /// Input is yielded before output, and both are read at enumeration time.
        /// </summary>
        public override IEnumerable<IConnectorViewModel> GetAllConnectors() {
            yield return InputConnector;
            yield return OutputConnector;
        }
    }
}
