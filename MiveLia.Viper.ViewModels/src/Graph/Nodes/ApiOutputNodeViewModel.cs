/*
 * Mirrors the API input node for the other direction. It exposes an API output node's single input
 * connector as a view model, derived from the input parameter id in each snapshot of the node
 * stream.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    public class ApiOutputNodeViewModel : NodeViewModel
    {
        private readonly IReactiveOneWayBinding<InputConnectorViewModel> _inputConnector;

        public ApiOutputNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.ApiOutput> node,
            Func<ParameterId, InputConnectorViewModel> createInputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            // The lambda matches an existing connector view model to the id by its ParameterId.
            _inputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Input.Id),
                createInputConnector, (vm, p) => vm.Id.ParameterId == p, nameof(InputConnector));
        }

        public InputConnectorViewModel InputConnector => _inputConnector.Value;

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Only one connector is yielded, because this node kind has exactly one input.
            yield return InputConnector;
        }
    }
}
