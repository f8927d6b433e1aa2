/*
 * Exposes an image collection node, which has no connectors, with a title and an open command.
 */
using System;
using System.Collections.Generic;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using Prism.Commands;
using Brirotra.GraphView.Api;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.Graph.Nodes
{
    public class ImageCollectionNodeViewModel : NodeViewModel
    {
        public ImageCollectionNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<ImageCollection> node, Action<Message> dispatch)
            : base(id, nodeContext, dispatch)
        {
            // Sent during construction before any binding is set up, so each new view model of
            // this kind requests camera devices.
            dispatch(new Message.LoadCameraDevices());
            // Falls back to UnitName when UserName is null.
            titleBinding = CreateOneWayBinding(node.Select(n => n.Info.UserName ?? n.UnitName), nameof(Title));
            OpenNodeCommand = BindCommand(() => dispatch(new Message.OpenGraphNode(id)), null, true); 
        }

        public string Title => titleBinding.Value;
        private readonly IReactiveOneWayBinding<string> titleBinding;

        public System.Windows.Input.ICommand OpenNodeCommand { get; }

        public override IEnumerable<IConnectorViewModel> GetAllConnectors()
        {
            // Yields an empty sequence, as this node has no connectors.
            yield break;
        }
    }
}
