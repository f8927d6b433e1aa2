/*
 * Pans and zooms a timeline viewport from mouse input caught at window level. On load the control
 * attaches move, wheel and right-button-up handlers to its window, and it removes them on unload.
 * A move with the right button pressed, or with the left button while MouseTool is Pan, shifts
 * Viewport by the time between the first pressed point and the cursor. The wheel asks Timeline to
 * zoom around the time under the cursor. _mouseDownTime and _drag are shared by the move, wheel
 * and button-up handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brirotra;
using Brirotra.Logger;
using System.Windows.Controls;
using MiveLia.Modules.Timeline.Api;

namespace MiveLia.Modules.Timeline.Controls
{
    /// <summary>
    /// Moves the viewport when the mouse is dragged over the control and zooms the timeline on mouse wheel.
    /// </summary>
    internal partial class MouseDragTimeBehaviour : UserControl
    {
        #region *** Fields - MouseArea ***

        /// <summary>
        /// The initial click position to be able to compute the drag delta.
        /// </summary>
        private double? _mouseDownTime;

        /// <summary>
        /// The last computed time, used when the conversion overflows.
        /// </summary>
        private TimeSpan _previousScreenToTime;

        /// <summary>
        /// The window the mouse handlers are attached to.
        /// </summary>
        private Window? _window;

        /// <summary>
        /// Whether a drag is in progress.
        /// </summary>
        private bool _drag;

        #endregion


        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseDragTimeBehaviour"/> class.
        /// </summary>
        public MouseDragTimeBehaviour()
        {
            this.InitializeComponent();
        }

        #endregion

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        /// <summary>
        /// Working drag values.
        /// </summary>
        private void OnWindowMouseMove(object sender, MouseEventArgs e)
        {
            // A move already handled elsewhere is ignored, so neither the anchor nor the drag flag
            // changes.
            if (e.Handled)
            {
                return;
            }

            Point mousePoint = e.GetPosition(this);

            // Only moves strictly inside the control are processed; outside it the handler does
            // nothing, so a drag in progress keeps its anchor and flag.
            if (mousePoint.X >= 0 && mousePoint.Y >= 0 && mousePoint.X < this.ActualWidth && mousePoint.Y < this.ActualHeight)
            {
                TimeSpan mouseTime = this.ScreenToTime(mousePoint.X);

                // Drag by the right mouse button or left mouse button and MouseTool == Pan
                if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed || 
                    this.MouseTool == TimelineMouseTool.Pan && e.LeftButton == MouseButtonState.Pressed)
                {
                    // Mouse is still down.
                    if (_mouseDownTime == null)
                    {
                        // The first pressed move stores the anchor time, which is never updated
                        // during the drag, because each viewport shift brings the anchor time back
                        // under the cursor.
                        _mouseDownTime = mouseTime.TotalSeconds;
                    }

                    // Example: with the anchor at 9 s and 10 ms per pixel, moving 50 px right puts
                    // 9.5 s under the cursor, so deltaX is -0.5 s; Begin goes from 10 s to 9.5 s
                    // and 9 s is again under the cursor, so the content follows the mouse.
                    double? deltaX = _mouseDownTime - mouseTime.TotalSeconds;

                    if (deltaX != 0)
                    {
                        this.Viewport = new TimeInterval(this.Viewport.Begin.TotalSeconds + deltaX.Value, this.Viewport.Length.TotalSeconds);
                        e.Handled = true;

                        // Setting _drag lets OnWindowPreviewMouseUp swallow the right-button
                        // release that ends this drag.
                        _drag = true;
                        return;
                    }
                }
                else
                {
                    // With no drag button pressed the anchor is cleared; this is also how a
                    // left-button pan ends, since only the right-button release is hooked.
                    _mouseDownTime = null;
                    _drag = false;
                }
            }
        }

        private void OnWindowMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point mousePoint = e.GetPosition(this);
            // Unlike the move handler, this bounds check includes the right and bottom edges.
            if (mousePoint.X >= 0 && mousePoint.X <= this.ActualWidth && 
                mousePoint.Y >= 0 && mousePoint.Y <= this.ActualHeight)
            {
                // Clearing the anchor makes the next drag measure from a fresh point in the zoomed
                // viewport.
                _mouseDownTime = null;

                TimeSpan mouseTime = this.ScreenToTime(e.GetPosition(this).X);

                // Any non-positive delta, including zero, zooms out; with a null Timeline nothing
                // happens.
                if (e.Delta > 0)
                {
                    this.Timeline?.ZoomIn(mouseTime);
                }
                else
                {
                    this.Timeline?.ZoomOut(mouseTime);
                }
            }
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            // hook to window to capture mouse events there as we move the mouse to a touching component
            _window = Window.GetWindow(this);
            // Window.GetWindow gives null when the control isn't hosted in a window; then no
            // handlers are attached and no panning or zooming happens.
            if (_window != null)
            {
                _window.MouseMove += this.OnWindowMouseMove;
                _window.PreviewMouseWheel += this.OnWindowMouseWheel;
                _window.PreviewMouseRightButtonUp += OnWindowPreviewMouseUp;
            }
            _drag = false;
        }

        void OnWindowPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDownTime = null;

            // Only a release that ended a real drag is marked handled, so a plain right click
            // still reaches other elements.
            if (_drag)
            {
                e.Handled = true;
                _drag = false;
            }
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            _drag = false;
            if (_window != null)
            {
                _window.MouseMove -= this.OnWindowMouseMove;
                _window.PreviewMouseWheel -= this.OnWindowMouseWheel;
                _window.PreviewMouseRightButtonUp -= OnWindowPreviewMouseUp;
            }
        }

        private void OnViewportChanged(TimeInterval oldValue, TimeInterval newValue)
        {
            this.InvalidateVisual();
        }

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MouseDragTimeBehaviour)d).OnViewportChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
        }

        public TimeInterval Viewport
        {
            get => (TimeInterval)this.GetValue(ViewportProperty);
            set => this.SetValue(ViewportProperty, value);
        }


        private static void OnMouseToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public TimelineMouseTool MouseTool
        {
            get => (TimelineMouseTool)this.GetValue(MouseToolProperty);
            set => this.SetValue(MouseToolProperty, value);
        }


        private TimeSpan ScreenToTime(double pixel)
        {
            // Viewport.Begin is the centre of the visible span: with Begin 10 s, Length 4 s and
            // 400 px width, a pixel is 10 ms and the left edge is 8 s, so pixel 100 maps to 9 s.
            TimeSpan timePerPixel = this.Viewport.Length / this.ActualWidth;
            TimeSpan begin = this.Viewport.Begin - this.Viewport.Length / 2.0;

            TimeSpan newTime;
            // Only the multiplication and addition are guarded; on overflow the last good result
            // is returned and the message is logged under the TimeCursor name.
            try
            {
                newTime = timePerPixel * pixel + begin;
            }
            catch (OverflowException exc)
            {
                AppLog.WriteError(nameof(TimeCursor), "You have reached the max zoom out level " + exc.Message);
                newTime = _previousScreenToTime;
            }

            // Each successful result becomes the fallback for the next overflow.
            _previousScreenToTime = newTime;

            return newTime;
        }
    }
}
