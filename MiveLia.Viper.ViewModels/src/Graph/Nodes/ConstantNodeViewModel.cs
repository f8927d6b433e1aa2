/*
 * Presents a constant node: the value type of its output, one output connector, and an editable
 * value. Reads come from the node stream. Edits are sent back as UpdateConstantNodeValue messages
 * through the dispatch delegate instead of being written to the model here.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    public class ConstantNodeViewModel : NodeViewModel
    {
        private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;
        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> _outputConnector;
        /// <summary>
        /// This holds the two-way binding. The getter reads from node snapshots, and the setter
        /// routes edits through dispatch.
        /// </summary>
        private readonly IReactiveTwoWayBinding<object> _value;

        public ConstantNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.Constant> node,
            Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            _valueType = CreateOneWayBinding(node.Select(n => n.Output.ValueType), nameof(ValueType));
            _outputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Output.Id),
                createOutputConnector, (vm, p) => vm.Id.ParameterId == p, nameof(OutputConnector));

            // The setter passes the node id together with the new value, so the receiver of the
            // message knows which constant node to update.
            _value = CreateTwoWayBinding(node.Select(x => x.Value),
                v => dispatch(new Message.UpdateConstantNodeValue(id, v)), nameof(Value));
        }

        public ParameterValueType ValueType => _valueType.Value;
        public OutputConnectorViewModel OutputConnector => _outputConnector.Value;

        public object Value
        {
            get => _value.Value;
            // Assigning Value hands the value to the binding's write path, which dispatches the
            // update message set up in the constructor.
            set => _value.Value = value;
        }

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            yield return OutputConnector;
        }
    }
}
