/*
 * Lays out the nodes of the attached GraphControl with MSAGL when the layout handler asks for it.
 * A request subscribes to node-layout signals, throttled to one second and moved onto the
 * behavior's dispatcher, and the first settled signal triggers one layout, after which the
 * subscription ends. The layout copies each node container's rendered size into a geometry graph
 * and links nodes through matching connector keys. It then runs the chosen algorithm, centers the
 * result on the control and hands the new positions back to the handler.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Threading;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Controls;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Incremental;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using Point = Brirotra.GraphView.Api.Point;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class AutoLayoutBehavior : Microsoft.Xaml.Behaviors.Behavior<GraphControl>
    {
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(ILayoutHandler), typeof(AutoLayoutBehavior),
            new FrameworkPropertyMetadata(null, OnHandlerChanged));

        public static readonly DependencyProperty LayoutSettingsProperty = DependencyProperty.Register(
            nameof(LayoutSettings), typeof(LayoutAlgorithmSettings), typeof(AutoLayoutBehavior),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Holds the latest node-layout signal (the int carries no meaning). Because it replays one
        /// value, a request made after any earlier change fires within a second even if no further
        /// change arrives.
        /// </summary>
        private readonly ISubject<int> _layoutUpdates = new ReplaySubject<int>(1);

        /// <summary>
        /// The pending throttled layout; set between a layout request and the layout it triggers,
        /// and cleared on detaching.
        /// </summary>
        private IDisposable _subscription;

        public ILayoutHandler Handler
        {
            get { return (ILayoutHandler)GetValue(HandlerProperty); }
            set { SetValue(HandlerProperty, value); }
        }

        public LayoutAlgorithmSettings LayoutSettings
        {
            get { return (LayoutAlgorithmSettings)GetValue(LayoutSettingsProperty); }
            set { SetValue(LayoutSettingsProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.NodeLayoutChanged += OnNodeLayoutChanged;

            if (Handler != null)
            {
                // OnHandlerChanged subscribes whenever the property changes, even before
                // attaching, so the handler is removed first to avoid a second subscription.
                Handler.LayoutRequested -= OnLayoutRequested;
                Handler.LayoutRequested += OnLayoutRequested;
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.NodeLayoutChanged -= OnNodeLayoutChanged;

            if (Handler != null)
                Handler.LayoutRequested -= OnLayoutRequested;

            // Dropping a pending layout here keeps DoLayout from running against a detached
            // control.
            _subscription?.Dispose();
            _subscription = null;

            base.OnDetaching();
        }

        /// <summary>
        /// Moves the LayoutRequested subscription from the old handler to the new one, whether or
        /// not the behavior is attached yet.
        /// </summary>
        private static void OnHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not AutoLayoutBehavior behavior)
                return;

            if (e.OldValue is ILayoutHandler oldHandler)
                oldHandler.LayoutRequested -= behavior.OnLayoutRequested;

            if (e.NewValue is ILayoutHandler newHandler)
                newHandler.LayoutRequested += behavior.OnLayoutRequested;
        }

        private void OnNodeLayoutChanged(object sender, EventArgs e)
        {
            _layoutUpdates.OnNext(0);
        }

        /// <summary>
        /// Each request replaces any pending one, and a layout runs only after one second without
        /// new signals: signals at 0, 400 and 900 ms give one layout near 1900 ms. ObserveOn brings
        /// the callback back to the dispatcher, since DoLayout reads WPF controls.
        /// </summary>
        private void OnLayoutRequested()
        {
            _subscription?.Dispose();
            _subscription = _layoutUpdates
                .Throttle(TimeSpan.FromSeconds(1))
                .ObserveOn(new DispatcherSynchronizationContext(Dispatcher))
                .Subscribe(_ =>
                {
                    // Ending the subscription makes each request one-shot, so size changes caused
                    // by the new positions do not start another layout.
                    _subscription?.Dispose();
                    _subscription = null;
                    DoLayout();
                });
        }

        private void DoLayout()
        {
            (GeometryGraph msagl, Node[] inputNodes, Node[] outputNodes) = CreateMsaglGraph();
            LayoutAlgorithmSettings settings = LayoutSettings ?? new FastIncrementalLayoutSettings();
            if (settings is SugiyamaLayoutSettings sugiyamaSettings)
            {
                // Input nodes go to the top layer and output nodes to the bottom layer. The pins of
                // earlier runs name nodes of earlier graphs, so they are dropped first.
                sugiyamaSettings.RemoveAllConstraints();
                sugiyamaSettings.PinNodesToMaxLayer(inputNodes);
                sugiyamaSettings.PinNodesToMinLayer(outputNodes);
            }

            // Any exception from the layout or from applying positions is written to the console
            // and swallowed, leaving the nodes where they were.
            try
            {
                LayoutHelpers.CalculateLayout(msagl, settings, null);
                UpdateViewGraph(msagl);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Returns an empty graph with no pinned nodes when there is no view graph or handler.
        /// </summary>
        private (GeometryGraph graph, Node[] inputNodes, Node[] outputNodes) CreateMsaglGraph()
        {
            GeometryGraph msagl = new GeometryGraph();
            IGraphViewModel viewGraph = AssociatedObject.Graph;
            ILayoutHandler handler = Handler;
            if (viewGraph == null || handler == null)
            {
                return (msagl, Array.Empty<Node>(), Array.Empty<Node>());
            }

            var inputNodes = new List<Node>();
            var outputNodes = new List<Node>();
            var nodeLookup = new Dictionary<INodeViewModel, Node>();
            var connectorLookup = new Dictionary<object, INodeViewModel>();

            // Nodes
            foreach (INodeViewModel node in viewGraph.Nodes)
            {
                // Excluded nodes and nodes without a realized container never reach the connector
                // lookup, so edges touching them are dropped below.
                if (handler.IsNodeExcluded(node))
                {
                    continue;
                }

                NodeContainer container = AssociatedObject.FindNodeContainer(node);
                if (container == null)
                {
                    continue;
                }

                // The rectangle matches the container's rendered size and is centered at half of
                // it, so a 120x40 container gives a box from (0,0) to (120,40).
                var msaglNode = new Node(CurveFactory.CreateRectangle(container.ActualWidth,
                    container.ActualHeight, new Microsoft.Msagl.Core.Geometry.Point(
                        container.ActualWidth * 0.5, container.ActualHeight * 0.5)))
                {
                    UserData = node
                };

                foreach (IConnectorViewModel connector in node.GetAllConnectors())
                {
                    // Dictionary.Add throws if two included nodes report the same connector key.
                    connectorLookup.Add(connector.ConnectorKey, node);
                }

                // A node that is both input and output is pinned by both Sugiyama calls.
                nodeLookup.Add(node, msaglNode);
                if (handler.IsInputNode(node))
                {
                    inputNodes.Add(msaglNode);
                }

                if (handler.IsOutputNode(node))
                {
                    outputNodes.Add(msaglNode);
                }

                msagl.Nodes.Add(msaglNode);
            }

            // Edges
            foreach (IConnectionViewModel connection in viewGraph.Connections)
            {
                connection.PropertyChanged += OnDummyPropertyChanged;
                object sourceKey = connection.SourceConnectorKey;
                object targetKey = connection.TargetConnectorKey;
                connection.PropertyChanged -= OnDummyPropertyChanged;

                // An edge is kept only when both connector keys resolve to included nodes.
                if (connectorLookup.TryGetValue(sourceKey, out INodeViewModel sourceNode)
                    && connectorLookup.TryGetValue(targetKey, out INodeViewModel targetNode)
                    && nodeLookup.TryGetValue(sourceNode, out Node source)
                    && nodeLookup.TryGetValue(targetNode, out Node target))
                {
                    var msaglEdge = new Edge(source, target)
                    {
                        UserData = connection,
                        Weight = 1
                    };
                    msagl.Edges.Add(msaglEdge);
                }
            }

            msagl.UpdateBoundingBox();

            return (msagl, inputNodes.ToArray(), outputNodes.ToArray());
        }

        private static void OnDummyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shifts the layout so its bounding-box center lands on the control's center. A box from x
        /// 0 to 400 and y 0 to 300 (center 200,150) in an 800x600 control gives an offset of
        /// (200,150). LeftTop.Y minus Height is the box's lower y, so a node spanning x 10 and y 20
        /// to 60 is placed at (210,170).
        /// </summary>
        private void UpdateViewGraph(GeometryGraph msagl)
        {
            ILayoutHandler handler = Handler;
            if (handler == null)
            {
                return;
            }

            // The box is recomputed because the layout moved the nodes.
            msagl.UpdateBoundingBox();
            var msaglCenterX = (msagl.BoundingBox.Left + msagl.BoundingBox.Right) / 2.0;
            var msaglCenterY = (msagl.BoundingBox.Top + msagl.BoundingBox.Bottom) / 2.0;
            var currentCenterX = AssociatedObject.ActualWidth / 2.0;
            var currentCenterY = AssociatedObject.ActualHeight / 2.0;
            double offsetX = currentCenterX - msaglCenterX;
            double offsetY = currentCenterY - msaglCenterY;
            var positions = new Dictionary<INodeViewModel, Point>();
            foreach (Node node in msagl.Nodes)
            {
                var viewNode = (INodeViewModel)node.UserData;
                Microsoft.Msagl.Core.Geometry.Point ll = node.BoundingBox.LeftTop;
                positions.Add(viewNode, new Point(offsetX + ll.X, offsetY + ll.Y - node.Height));
            }

            handler.UpdatePositions(positions);
        }
    }
}
