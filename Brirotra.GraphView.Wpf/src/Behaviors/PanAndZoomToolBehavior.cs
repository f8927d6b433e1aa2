/*
 * Pans the graph by dragging with the right mouse button and zooms around the pointer with the
 * wheel, forwarding both to an IPanAndZoomHandler. A right-button press asks the base for mouse
 * capture. Each captured move then passes the movement delta to Pan, and wheel input passes the
 * pointer position and a scaled amount to ZoomAround. A shared flag suppresses the context menu
 * after a drag, so a plain right click still opens it.
 */
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class PanAndZoomToolBehavior : MouseInteractionToolBehavior<PanAndZoomToolBehavior>
    {
        public static readonly DependencyProperty HandlerProperty 
            = DependencyProperty.Register(
                nameof(Handler),
                typeof(IPanAndZoomHandler),
                typeof(PanAndZoomToolBehavior),
                new FrameworkPropertyMetadata(
                    default(IPanAndZoomHandler)));

        public static readonly DependencyProperty PanCursorProperty 
            = DependencyProperty.Register(
                nameof(PanCursor),
                typeof(Cursor),
                typeof(PanAndZoomToolBehavior),
                new FrameworkPropertyMetadata(
                    default(Cursor)));

        /// <summary>
        /// Multiplies the wheel Delta. One standard notch reports 120, so the default 0.0005 passes
        /// 0.06 to ZoomAround.
        /// </summary>
        public static readonly DependencyProperty ZoomSpeedProperty
            = DependencyProperty.Register(
                nameof(ZoomSpeed),
                typeof(double),
                typeof(PanAndZoomToolBehavior),
                new FrameworkPropertyMetadata(
                    0.0005d));


        /// <summary>
        /// Set once a captured drag has moved and cleared on the next mouse-down;
        /// OnContextMenuOpening reads it.
        /// </summary>
        private bool _preventingContextMenu = false;


        public IPanAndZoomHandler? Handler
        {
            get => (IPanAndZoomHandler)GetValue(HandlerProperty);
            set => SetValue(HandlerProperty, value);
        }

        public Cursor? PanCursor
        {
            get => (Cursor)GetValue(PanCursorProperty);
            set => SetValue(PanCursorProperty, value);
        }

        public double ZoomSpeed
        {
            get => (double)GetValue(ZoomSpeedProperty);
            set => SetValue(ZoomSpeedProperty, value);
        }


        protected override void OnActivated()
        {
            base.OnActivated();

            AssociatedObject.ContextMenuOpening += OnContextMenuOpening;
        }

        protected override void OnDeactivating()
        {
            AssociatedObject.ContextMenuOpening -= OnContextMenuOpening;

            base.OnDeactivating();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e, out bool captureMouse)
        {
            captureMouse = false;
            // Reset on every press, so a right click without movement leaves the context menu
            // allowed.
            _preventingContextMenu = false;

            if (e.RightButton == MouseButtonState.Pressed)
            {
                captureMouse = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (HasCapturedMouse is true)
            {
                if (Handler is IPanAndZoomHandler handler)
                {
                    if (MouseMoveDelta is Vector delta)
                    {
                        _preventingContextMenu = true;
                        AssociatedObject.Cursor = PanCursor;

                        // The delta is in raw canvas-layer units, taken from consecutive mouse
                        // events.
                        handler.Pan(delta.ToViewModelVector());
                    }
                }
            }
        }

        protected override void OnLostMouseCapture()
        {
            // The base calls this before clearing DidCaptureMouse, so the cursor is restored only
            // when this tool held the capture.
            if (DidCaptureMouse is true)
            {
                AssociatedObject.Cursor = default;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (Handler is IPanAndZoomHandler handler)
            {
                if (MousePoint is Point mousePoint)
                {
                    handler.ZoomAround(mousePoint.ToViewModelPoint(), e.Delta * ZoomSpeed);
                }
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the menu from opening after a right-button pan.
            if (_preventingContextMenu is true)
            {
                e.Handled = true;
            }
        }
    }
}
