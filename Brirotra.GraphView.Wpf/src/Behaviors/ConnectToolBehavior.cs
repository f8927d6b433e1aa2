/*
 * Lets the user draw a connection by pressing the left button on one connector and releasing it
 * over another. The press records the start connector, asks the base class to capture the mouse
 * and, when a preview router is set, shows it in the overlay canvas. Moves update the preview's
 * end point and switch the cursor according to whether the handler accepts the hovered connector.
 * Release connects when allowed, and losing capture then resets the cursor, the start connector
 * and the preview.
 */
using System.Windows;
using System.Windows.Input;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Controls;
using Vector = System.Windows.Vector;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class ConnectToolBehavior : MouseInteractionToolBehavior<ConnectToolBehavior>
    {
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(IConnectHandler), typeof(ConnectToolBehavior),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ConnectionAllowedCursorProperty = DependencyProperty.Register(
            nameof(ConnectionAllowedCursor), typeof(Cursor), typeof(ConnectToolBehavior),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ConnectionNotAllowedCursorProperty = DependencyProperty.Register(
            nameof(ConnectionNotAllowedCursor), typeof(Cursor), typeof(ConnectToolBehavior),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PreviewRouterControlProperty = DependencyProperty.Register(
            nameof(PreviewRouterControl), typeof(RouterControl), typeof(ConnectToolBehavior),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// One container is reused for every drag and holds the preview router while it is shown.
        /// </summary>
        private readonly ConnectionContainer _previewConnectionContainer = new ConnectionContainer();

        /// <summary>
        /// Set only during a drag that began on a connector; OnMouseMove and OnMouseUp do nothing
        /// while it is null.
        /// </summary>
        private IConnectorViewModel _startConnector;

        public IConnectHandler Handler
        {
            get { return (IConnectHandler)GetValue(HandlerProperty); }
            set { SetValue(HandlerProperty, value); }
        }

        public Cursor ConnectionAllowedCursor
        {
            get { return (Cursor)GetValue(ConnectionAllowedCursorProperty); }
            set { SetValue(ConnectionAllowedCursorProperty, value); }
        }

        public Cursor ConnectionNotAllowedCursor
        {
            get { return (Cursor)GetValue(ConnectionNotAllowedCursorProperty); }
            set { SetValue(ConnectionNotAllowedCursorProperty, value); }
        }

        public RouterControl PreviewRouterControl
        {
            get { return (RouterControl)GetValue(PreviewRouterControlProperty); }
            set { SetValue(PreviewRouterControlProperty, value); }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e, out bool captureMouse)
        {
            captureMouse = false;
            // A drag starts only with the left button down, the right button up and a hit
            // connector control whose Connector is set; otherwise the mouse is not captured.
            if (e.LeftButton == MouseButtonState.Pressed && MousePointHitTest<ConnectorControl>() is
                    { Connector: { } startConnector } pressedConnectorHandle
                && e.RightButton != MouseButtonState.Pressed)
            {
                if (PreviewRouterControl is { } previewRouterControl)
                {
                    // The preview leaves the start along the connector's direction and enters the
                    // end from the opposite one, so a direction of (1,0) gives a target direction
                    // of (-1,0). The start point falls back to the mouse point when the
                    // connector's center is not known.
                    previewRouterControl.SourceDirection = new Vector(startConnector.Direction.X,
                        startConnector.Direction.Y);
                    previewRouterControl.TargetDirection = -previewRouterControl.SourceDirection;
                    previewRouterControl.SourceConnectorPoint =
                        pressedConnectorHandle.GetCenterPosition() ?? MousePoint;
                    previewRouterControl.TargetConnectorPoint = MousePoint;
                    _previewConnectionContainer.Content = previewRouterControl;
                    AssociatedObject.OverlayCanvas?.Children.Add(_previewConnectionContainer);
                }

                _startConnector = startConnector;
                captureMouse = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (HasCapturedMouse && Handler is { } handler && _startConnector is { } startConnector)
            {
                if (PreviewRouterControl is { } previewRouterControl)
                {
                    previewRouterControl.TargetConnectorPoint = MousePoint;
                }

                // The cursor is cleared over the start connector or empty space, set to the
                // allowed cursor when the handler accepts the pair, and set to the not-allowed
                // cursor otherwise.
                if (MousePointHitTest<ConnectorControl>() is { Connector: { } connector })
                {
                    if (ReferenceEquals(startConnector, connector))
                    {
                        AssociatedObject.Cursor = null;
                    }
                    else if (handler.CanConnect(startConnector, connector))
                    {
                        AssociatedObject.Cursor = ConnectionAllowedCursor;
                    }
                    else
                    {
                        AssociatedObject.Cursor = ConnectionNotAllowedCursor;
                    }
                }
                else
                {
                    AssociatedObject.Cursor = null;
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // The checks match those in OnMouseMove, so Connect runs only when the cursor last
            // showed the connection as allowed.
            if (HasCapturedMouse && Handler is { } handler && _startConnector is { } startConnector &&
                MousePointHitTest<ConnectorControl>() is { Connector: { } endConnector }
                && !ReferenceEquals(startConnector, endConnector) && handler.CanConnect(startConnector, endConnector))
            {
                handler.Connect(startConnector, endConnector);
            }
        }

        protected override void OnLostMouseCapture()
        {
            // Cleanup runs only when DidCaptureMouse is set, so a capture loss outside a drag
            // leaves the cursor and the overlay alone.
            if (DidCaptureMouse)
            {
                AssociatedObject.Cursor = null;
                _startConnector = null;

                if (PreviewRouterControl is { } previewRouterControl)
                {
                    // This clears every child of the overlay canvas, not only the preview
                    // container, and resets the router's ends so the next drag starts empty.
                    AssociatedObject.OverlayCanvas?.Children.Clear();
                    _previewConnectionContainer.Content = null;
                    previewRouterControl.SourceDirection = null;
                    previewRouterControl.TargetDirection = null;
                    previewRouterControl.SourceConnectorPoint = null;
                    previewRouterControl.TargetConnectorPoint = null;
                }
            }
        }
    }
}
