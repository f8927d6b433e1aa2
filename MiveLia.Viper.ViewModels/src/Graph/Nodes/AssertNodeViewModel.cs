/*
 * Builds input connector view models for an assert node from two sources. One is the node's
 * declared inputs. The other is the parameter ids the node context reports as connected but the
 * node no longer declares, so those stray links still get a connector.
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
    public class AssertNodeViewModel : NodeViewModel
    {
        public AssertNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.Assert> node,
            Func<ParameterId, InputConnectorViewModel> createInputConnector, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            // This stream is reused by the Filter below, which decides which connected ids count
            // as invalid.
            var validInputParameterIds = node.Select(n => n.Inputs.Ids);

            InputConnectors = BindListAsViewModels(node.Select(n => n.Inputs.Ids),
                createInputConnector, (vm, p) => vm.Id.ParameterId == p);

            // SelectDistinct is applied to the connected ids before Filter drops any id that is
            // still a declared input. For example, inputs {a,b} and connected {b,c} give
            // InputConnectors a,b and InvalidInputConnectors c.
            InvalidInputConnectors = BindListAsViewModels(nodeContext.SelectDistinct(c => c.ConnectedInputParameterIds),
                createInputConnector, (vm, p) => vm.Id.ParameterId == p)
                .Filter(validInputParameterIds, (validParameterIds, vm) => !validParameterIds.Contains(vm.Id.ParameterId));
        }

        public IEnumerable<InputConnectorViewModel> InputConnectors { get; }

        public IEnumerable<InputConnectorViewModel> InvalidInputConnectors { get; }

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // The valid connectors come first and the invalid ones after. An id cannot appear in
            // both lists, because the filter excludes declared inputs.
            return InputConnectors.Concat(InvalidInputConnectors);
        }
    }
}
