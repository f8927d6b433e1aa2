/*
 * Base for graph tools that react to the mouse. While the tool is active it subscribes to the
 * control's mouse events, records positions and movement, and then calls the virtual On hooks that
 * subclasses override. Before each hook runs, it updates MouseDownPoint, MousePoint and
 * MouseMoveDelta, so overrides read the state of the current event. A subclass asks for capture
 * through OnMouseDown's out parameter; the base then captures, releases the capture after
 * OnMouseUp and clears the flag when capture is lost. Positions are kept twice: offset-adjusted
 * ones for subclasses and raw canvas-layer ones for hit testing.
 */
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public abstract class MouseInteractionToolBehavior<TBehavior> : ToolBehavior<TBehavior> where TBehavior : MouseInteractionToolBehavior<TBehavior>
    {
        public static readonly DependencyProperty UsePreviewMouseDownProperty
            = DependencyProperty.Register(
                nameof(UsePreviewMouseDown),
                typeof(bool),
                typeof(MouseInteractionToolBehavior<TBehavior>),
                new FrameworkPropertyMetadata(
                    default(bool),
                    new PropertyChangedCallback(OnUsePreviewMouseDownChanged)));
        
        /// <summary>
        /// Raw positions relative to the canvas layer, before the offset shift. They feed
        /// MouseMoveDelta and the hit-test helpers.
        /// </summary>
        private Point? _rawMouseDownPoint = default;
        private Point? _rawMousePoint = default;


        public bool UsePreviewMouseDown
        {
            get => (bool)GetValue(UsePreviewMouseDownProperty);
            set => SetValue(UsePreviewMouseDownProperty, value);
        }


        /// <summary>
        /// Set captureMouse to true to make the base capture the mouse after this returns; the
        /// default never captures.
        /// </summary>
        protected virtual void OnMouseDown(MouseButtonEventArgs e, out bool captureMouse)
        {
            captureMouse = false;
        }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void OnMouseUp(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnLostMouseCapture()
        {
        }

        protected virtual void OnMouseWheel(MouseWheelEventArgs e)
        {
        }


        protected override void OnActivated()
        {
            if (UsePreviewMouseDown is true)
            {
                AssociatedObject.PreviewMouseDown += OnMouseDown;
            }
            else
            {
                AssociatedObject.MouseDown += OnMouseDown;
            }
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseUp += OnMouseUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
            AssociatedObject.MouseWheel += OnMouseWheel;
        }

        protected override void OnDeactivating()
        {
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            AssociatedObject.MouseUp -= OnMouseUp;
            AssociatedObject.MouseMove -= OnMouseMove;
            // The current UsePreviewMouseDown value selects which event to unhook. This matches
            // the subscription because OnUsePreviewMouseDownChanged moves the handler whenever the
            // value changes while the tool is active.
            if (UsePreviewMouseDown is true)
            {
                AssociatedObject.PreviewMouseDown -= OnMouseDown;
            }
            else
            {
                AssociatedObject.MouseDown -= OnMouseDown;
            }
        }

        private static void OnUsePreviewMouseDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is moved when the tool is inactive or detached, since OnActivated reads the
            // current value when it next subscribes.
            if (d is MouseInteractionToolBehavior<TBehavior> behavior && behavior.IsActive && behavior.AssociatedObject is not null)
            {
                if (behavior.UsePreviewMouseDown is true)
                {
                    behavior.AssociatedObject.MouseDown -= behavior.OnMouseDown;
                    behavior.AssociatedObject.PreviewMouseDown += behavior.OnMouseDown;
                }
                else 
                {
                    behavior.AssociatedObject.PreviewMouseDown -= behavior.OnMouseDown;
                    behavior.AssociatedObject.MouseDown += behavior.OnMouseDown;
                }
            }
        }


        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedObject.CanvasLayer is Panels.PanAndZoomCanvas sourceCanvasLayer)
            {
                var sourcePoint = e.GetPosition(sourceCanvasLayer);
                var scaledPoint = sourcePoint.OffsettedBy(-AssociatedObject.OffsetX, -AssociatedObject.OffsetY);
                // Computed from the previous raw point before that point is overwritten below, and
                // the lifted subtraction gives null when there was no previous point. For example,
                // raw (10,10) then (14,7) gives a delta of (4,-3).
                MouseMoveDelta = sourcePoint - _rawMousePoint;
                MouseDownPoint = scaledPoint; 
                MousePoint = scaledPoint;
                _rawMouseDownPoint = sourcePoint;
                _rawMousePoint = sourcePoint;
            }
            else
            {
                // Without a canvas layer every position is reset to null, so helpers and
                // subclasses see no position rather than a stale one.
                MouseMoveDelta = default;
                MouseDownPoint = default;
                MousePoint = default;
                _rawMouseDownPoint = default;
                _rawMousePoint = default;
            }

            OnMouseDown(e, out var captureMouse);

            // DidCaptureMouse is set whether or not CaptureMouse succeeds, which is why
            // HasCapturedMouse also checks IsMouseCaptured.
            if (captureMouse is true)
            {
                AssociatedObject.CaptureMouse();
                DidCaptureMouse = true;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (AssociatedObject.CanvasLayer is Panels.PanAndZoomCanvas sourceCanvasLayer)
            {
                var sourcePoint = e.GetPosition(sourceCanvasLayer);
                var scaledPoint = sourcePoint.OffsettedBy(-AssociatedObject.OffsetX, -AssociatedObject.OffsetY);
                MouseMoveDelta = sourcePoint - _rawMousePoint;
                MousePoint = scaledPoint;
                _rawMousePoint = sourcePoint;
            }
            else
            {
                MouseMoveDelta = default;
                MousePoint = default;
                _rawMousePoint = default;
            }

            OnMouseMove(e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedObject.CanvasLayer is Panels.PanAndZoomCanvas sourceCanvasLayer)
            {
                var sourcePoint = e.GetPosition(sourceCanvasLayer);
                var scaledPoint = sourcePoint.OffsettedBy(-AssociatedObject.OffsetX, -AssociatedObject.OffsetY);
                MouseMoveDelta = sourcePoint - _rawMousePoint;
                MousePoint = scaledPoint;
                _rawMousePoint = sourcePoint;
            }
            else
            {
                MouseMoveDelta = default;
                MousePoint = default;
                _rawMousePoint = default;
            }

            // The subclass hook runs while capture is still held, so it still sees
            // HasCapturedMouse as true. Releasing afterwards leads to OnLostMouseCapture, which
            // clears the flag.
            OnMouseUp(e);

            if (HasCapturedMouse is true)
            {
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // The hook runs before the flag is cleared, so overrides can still test
            // DidCaptureMouse to learn whether this tool held the capture.
            OnLostMouseCapture();
            DidCaptureMouse = false;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            OnMouseWheel(e);
        }


        protected Point? MouseDownPoint { get; private set; }

        protected Point? MousePoint { get; private set; }

        protected Vector? MouseMoveDelta { get; private set; }

        protected bool DidCaptureMouse { get; private set; }

        /// <summary>
        /// True only when this tool requested capture and the control still holds it. Capture taken
        /// by other code, or capture already lost, does not count.
        /// </summary>
        protected bool HasCapturedMouse => DidCaptureMouse && AssociatedObject.IsMouseCaptured is true;


        protected T? MousePointHitTest<T>(Func<T, bool>? predicate = default) where T : UIElement
        {
            // Hit testing uses the raw canvas-layer position, not the offset-adjusted MousePoint.
            if (_rawMousePoint is Point rawMousePoint &&
                AssociatedObject.CanvasLayer is Panels.PanAndZoomCanvas targetCanvasLayer)
            {
                return targetCanvasLayer.HitTest<T>(rawMousePoint, predicate);
            }
            return default;
        }

        protected IList<T>? MouseDragRectHitTest<T>(Func<T, bool>? predicate = default) where T : UIElement
        {
            if (AssociatedObject.CanvasLayer is Panels.PanAndZoomCanvas targetCanvasLayer)
            {
                if (_rawMouseDownPoint is Point rawMouseDownPoint &&
                    _rawMousePoint is Point rawMousePoint)
                {
                    // A Rect built from two corners normalizes them, so dragging in any direction
                    // works. For example, (50,40) and (10,20) give X=10, Y=20, width 40 and height
                    // 20.
                    return targetCanvasLayer.HitTest<T>(new RectangleGeometry(new Rect(rawMouseDownPoint, rawMousePoint)), predicate);
                }
            }
            return default;
        }

        protected RectangleGeometry? CreateMouseDragRectGeometry()
        {
            if (MouseDownPoint is Point mouseDownPoint && 
                MousePoint is Point mousePoint)
            {
                // Uses the offset-adjusted points, unlike MouseDragRectHitTest, which uses the raw
                // ones. It returns null until both a mouse-down point and a current point exist.
                return new RectangleGeometry(new Rect(mouseDownPoint, mousePoint)).Frozen<RectangleGeometry>();
            }
            return default;
        }
    }
}
