/*
 * Forwards pan and zoom gestures from the graph view as messages, passing the pan offset, and the
 * zoom point with its delta, as plain numbers.
 */
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;

namespace MiveLia.Viper.ViewModels.Graph.Handlers {

    public class PanAndZoomHandler : IPanAndZoomHandler {
        
        private readonly Action<Message> dispatch;

        public PanAndZoomHandler(Action<Message> dispatch) {
            this.dispatch=dispatch;
        }

        public void Pan(Vector delta) {
            dispatch(new Message.PanGraph(delta.X, delta.Y));
        }

        public void ZoomAround(Point point, double delta) {
            dispatch(new Message.ZoomGraphAroundPoint(point.X, point.Y, delta));
        }
    }
}
