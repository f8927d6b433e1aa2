/*
 * Links the graph view's automatic layout to the document. A request fires the LayoutRequested
 * event, callers then ask which nodes are excluded or are inputs or outputs, and the finished
 * positions are dispatched as one message for this document. A node filter set by a request stays
 * in force until the next request replaces it.
 */
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System.Collections.Immutable;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Point = Brirotra.GraphView.Api.Point;

namespace MiveLia.Viper.ViewModels.Graph.Handlers {

    public class LayoutHandler : ILayoutHandler {

        private readonly DocumentId documentId;
        private readonly Action<Message> dispatch;

        event Action? InternalLayoutRequested;
        
        /// <summary>
        /// <c>True</c> if at least one layout has been requested through <see cref="RequestInitialLayout"/>.
        /// </summary>
        private bool _wasInitialLayoutRequested = false;
        /// <summary>
        /// Null means every node takes part in the layout; otherwise only the listed node ids do.
        /// </summary>
        private IImmutableSet<NodeId>? _currentNodeFilter = null;

        public LayoutHandler(DocumentId documentId, Action<Message> dispatch) {
            this.documentId = documentId;
            this.dispatch = dispatch;
        }

        public bool IsNodeExcluded(INodeViewModel nodeViewModel) {
            // The cast requires every node view model passed here to be a NodeViewModel.
            bool visible = _currentNodeFilter?.Contains(((NodeViewModel)nodeViewModel).Id) ?? true;
            return visible==false;
        }
        
        public bool IsInputNode(INodeViewModel nodeViewModel) {
            return nodeViewModel is ParameterInputNodeViewModel or ApiInputNodeViewModel;
        }

        public bool IsOutputNode(INodeViewModel nodeViewModel) {
           return nodeViewModel is ParameterOutputNodeViewModel or ApiOutputNodeViewModel;
        }

        public void UpdatePositions(IReadOnlyDictionary<INodeViewModel, Point> positions) {
            // Keys become node ids, so two view models with the same Id would make
            // ToImmutableDictionary throw.
            var immutablePositions = positions.Select(_=>new KeyValuePair<NodeId, Drarelix.Viper.Model.Point>(((NodeViewModel)_.Key).Id, new Drarelix.Viper.Model.Point(_.Value.X,_.Value.Y))).ToImmutableDictionary();

            dispatch(new Message.OnGraphLayoutCompleted(documentId, immutablePositions));
        }

        public event Action? LayoutRequested {
            add {
                InternalLayoutRequested += value;

                // We have to check if a layout was requested through InitialLayout(). Otherwise the layout could be missed if the handler doesn't exist yet
                if(_wasInitialLayoutRequested) {
                    _currentNodeFilter = null;
                    InternalLayoutRequested?.Invoke();
                }
            }
            remove {
                InternalLayoutRequested -= value;
            }
        }
        
        public void RequestLayout(IImmutableSet<NodeId>? nodeFilter) {
            _currentNodeFilter = nodeFilter;

            InternalLayoutRequested?.Invoke();
        }

        public void RequestInitialLayout() {
            _currentNodeFilter = null;
            
            InternalLayoutRequested?.Invoke();

            // The flag is set after invoking, so only subscribers added later replay the request.
            _wasInitialLayoutRequested = true;
        }
    }
}
