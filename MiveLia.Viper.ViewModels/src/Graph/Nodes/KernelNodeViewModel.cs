/*
 * Presents a kernel node to the graph view with three connectors: shape input, enabled input and
 * output. Each connector property reads a one-way binding built from three parts: the parameter id
 * taken from the node stream, a factory that creates the connector view model, and a matcher that
 * compares a view model's ParameterId with that id. Position, selection and the other node-wide
 * state come from the base class through the context stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Connectors;

namespace MiveLia.Viper.ViewModels.Graph.Nodes {
    public class KernelNodeViewModel : NodeViewModel {
        /// <summary>
        /// Both input connector bindings use the same input factory and differ only in which kernel
        /// parameter they follow.
        /// </summary>
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<InputConnectorViewModel> shapeInputConnector;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<InputConnectorViewModel> enabledInputConnector;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<OutputConnectorViewModel> outputConnector;

        public KernelNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.Kernel> node, Func<ParameterId, InputConnectorViewModel> createInputConnector, Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch) {
            // The matcher lets the binding test a connector view model against each newly emitted
            // parameter id. The last string is the name of the property below that reads this
            // binding.
            shapeInputConnector = CreateOneWayAsViewModelBinding(node.Select((Node.Kernel n) => n.ShapeInput.Id), createInputConnector, delegate(InputConnectorViewModel vm, ParameterId p) {
                return vm.Id.ParameterId == p;
            }, "ShapeInputConnector");
            enabledInputConnector = CreateOneWayAsViewModelBinding(node.Select((Node.Kernel n) => n.EnabledInput.Id), createInputConnector, delegate(InputConnectorViewModel vm, ParameterId p) {
                return vm.Id.ParameterId == p;
            }, "EnabledInputConnector");
            outputConnector = CreateOneWayAsViewModelBinding(node.Select((Node.Kernel n) => n.Output.Id), createOutputConnector, delegate(OutputConnectorViewModel vm, ParameterId p) {
                return vm.Id.ParameterId == p;
            }, "OutputConnector");
        }

        public InputConnectorViewModel ShapeInputConnector {
            get {
                return shapeInputConnector.Value;
            }
        }

        public InputConnectorViewModel EnabledInputConnector {
            get {
                return enabledInputConnector.Value;
            }
        }

        public OutputConnectorViewModel OutputConnector {
            get {
                return outputConnector.Value;
            }
        }

        /// <summary>
        /// Yields shape input, enabled input, then output, in that order, reading each property at
        /// enumeration time so the current binding values come back.
        /// </summary>
        public override IEnumerable<IConnectorViewModel> GetAllConnectors() {
            yield return ShapeInputConnector;
            yield return EnabledInputConnector;
            yield return OutputConnector;
        }
    }
}
