/*
 * Exposes an API input node's single output connector as a view model that follows a stream of
 * node snapshots. Connector view models are built from parameter ids by a factory passed in by the
 * caller.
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
    public class ApiInputNodeViewModel : NodeViewModel
    {
        private readonly IReactiveOneWayBinding<OutputConnectorViewModel> _outputConnector;

        public ApiInputNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.ApiInput> node,
            Func<ParameterId, OutputConnectorViewModel> createOutputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            // Each snapshot is reduced to its output parameter id. The lambda checks whether the
            // current connector view model already carries the incoming id. The property name is
            // passed so the binding is tied to OutputConnector.
            _outputConnector = CreateOneWayAsViewModelBinding(node.Select(n => n.Output.Id),
                createOutputConnector, (vm, p) => vm.Id.ParameterId == p, nameof(OutputConnector));
        }

        public OutputConnectorViewModel OutputConnector => _outputConnector.Value;

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Only one connector is yielded, because this node kind has exactly one output.
            yield return OutputConnector;
        }
    }
}
