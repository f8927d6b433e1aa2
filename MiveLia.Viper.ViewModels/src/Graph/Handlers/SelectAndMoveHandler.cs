/*
 * Turns selection and drag actions from the graph view into messages, splitting the selected items
 * into node ids and connection ids.
 */
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using System.Collections.Immutable;
using MiveLia.Viper.ViewModels.Graph.Nodes;

namespace MiveLia.Viper.ViewModels.Graph.Handlers {

    public class SelectAndMoveHandler : ISelectAndMoveHandler {
        
        private readonly Action<Message> dispatch;

        public SelectAndMoveHandler(Action<Message> dispatch) {
            this.dispatch=dispatch;
        }

        public void Select(ISelectable item) {
            // Single-item calls wrap the item in a list and reuse the list overload.
            Select([item]);
        }

        public void Select(IList<ISelectable> items) {
            // Items that are neither NodeViewModel nor ConnectionViewModel are dropped, and
            // duplicate ids collapse in the sets; an empty list still dispatches a message with
            // two empty sets.
            var nodes = items.OfType<NodeViewModel>().Select(n => n.Id).ToImmutableHashSet();
            var connections = items.OfType<ConnectionViewModel>().Select(c => c.Id).ToImmutableHashSet();

            dispatch(new Message.SelectGraphElements(nodes, connections));
        }
        
        public void Deselect(ISelectable item) {
            Deselect([item]);
        }

        public void Deselect(IList<ISelectable> items) {
            var nodes = items.OfType<NodeViewModel>().Select(n => n.Id).ToImmutableHashSet();
            var connections = items.OfType<ConnectionViewModel>().Select(c => c.Id).ToImmutableHashSet();

            dispatch(new Message.DeselectGraphElements(nodes, connections));
        }

        public void DeselectAll() {
            dispatch(new Message.DeselectAllGraphElements());
        }

        public void MoveSelected(Vector delta) {
            // Only the offset is sent; the message names no nodes.
            dispatch(new Message.MoveSelectedGraphNodes(delta.X, delta.Y));
        }
    }
}
