/*
 * Draws three time-based overlays: a vertical marker line, a filled selection rectangle and a
 * display-window rectangle with edge lines. Each time is turned into a pixel by TimeToScreen,
 * which treats Viewport.Begin as the centre of a span of Viewport.Length spread across
 * ActualWidth. Changes to Viewport, Selection, DisplayWindows and Marker invalidate the visual so
 * OnRender runs again, while the pens and brushes are only read while rendering. A zero Viewport
 * maps every time to pixel 0 and suppresses the marker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra;

namespace MiveLia.Modules.Timeline.Controls
{
    /// <summary>
    /// The selections and juicy details are painted in this usercontrol.
    /// </summary>
    internal partial class TimeCursor : UserControl
    {
        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCursor"/> class.
        /// </summary>
        public TimeCursor()
        {
            this.InitializeComponent();
        }

        #endregion

        #region *** Overridden methods ***

        /// <summary>
        /// Renders the marker, the selection and the display windows.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // The drawing order sets the layering: the marker is drawn first, so the selection and
            // display-window fills are painted over it where they overlap.
            this.RenderLine(dc, this.Marker, this.MarkerPen);
            this.RenderSelection(dc, this.Selection);
            this.RenderDisplayWindows(dc, this.DisplayWindows);

            base.OnRender(dc);
        }

        private void OnViewportChanged(TimeInterval oldValue, TimeInterval newValue)
        {
            // Each instance change handler only invalidates the visual; OnRender reads the current
            // property values again instead of using the arguments.
            this.InvalidateVisual();
        }

        private void OnSelectionChanged(TimeInterval oldValue, TimeInterval newValue)
        {
            this.InvalidateVisual();
        }

        private void OnOffsetChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            this.InvalidateVisual();
        }

        private void OnMarkerChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            this.InvalidateVisual();
        }
        #endregion

        #region *** Methods - Dependency properties ***

        /// <summary>
        /// Identifies the <see cref="Viewport"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(TimeCursor),
                new PropertyMetadata(TimeInterval.Zero, OnViewportChanged));

        /// <summary>
        /// Identifies the <see cref="Selection"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register(nameof(Selection), typeof(TimeInterval), typeof(TimeCursor),
                new PropertyMetadata(TimeInterval.Zero, OnSelectionChanged));

        /// <summary>
        /// Identifies the <see cref="DisplayWindows"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayWindowsProperty =
            DependencyProperty.Register(nameof(DisplayWindows), typeof(TimeInterval), typeof(TimeCursor),
                new PropertyMetadata(TimeInterval.Zero, OnDisplayWindowsChanged));

        /// <summary>
        /// Identifies the <see cref="Marker"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register(nameof(Marker), typeof(TimeSpan), typeof(TimeCursor),
                new PropertyMetadata(TimeSpan.Zero, OnMarkerChanged));

        /// <summary>
        /// Identifies the <see cref="MarkerPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerPenProperty =
            DependencyProperty.Register(nameof(MarkerPen), typeof(Pen), typeof(TimeCursor),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="DisplayWindowsPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayWindowsPenProperty =
            DependencyProperty.Register(nameof(DisplayWindowsPen), typeof(Pen), typeof(TimeCursor),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="SelectionBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty =
            DependencyProperty.Register(nameof(SelectionBrush), typeof(Brush), typeof(TimeCursor),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="DisplayWindowsBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayWindowsBrushProperty =
            DependencyProperty.Register(nameof(DisplayWindowsBrush), typeof(Brush), typeof(TimeCursor),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The static callbacks registered in the metadata cast the sender to TimeCursor and pass
        /// the typed old and new values to the instance handler.
        /// </summary>
        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeCursor)d).OnViewportChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
        }

        public TimeInterval Viewport
        {
            get => (TimeInterval)this.GetValue(ViewportProperty);
            set => this.SetValue(ViewportProperty, value);
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeCursor)d).OnSelectionChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
        }

        public TimeInterval Selection
        {
            get => (TimeInterval)this.GetValue(SelectionProperty);
            set => this.SetValue(SelectionProperty, value);
        }

        /// <summary>
        /// DisplayWindows changes go through OnSelectionChanged; since that handler only
        /// invalidates the visual, the result is the same redraw.
        /// </summary>
        private static void OnDisplayWindowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeCursor) d).OnSelectionChanged((TimeInterval) e.OldValue, (TimeInterval) e.NewValue);
        }

        public TimeInterval DisplayWindows
        {
            get=> (TimeInterval)GetValue(DisplayWindowsProperty);
            set=> SetValue(DisplayWindowsProperty, value);

        }
        private static void OnMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeCursor)d).OnMarkerChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }

        public TimeSpan Marker
        {
            get => (TimeSpan)this.GetValue(MarkerProperty);
            set => this.SetValue(MarkerProperty, value);
        }

        /// <summary>
        /// MarkerPen and the other pen and brush properties have no change callback, so setting one
        /// doesn't invalidate the visual by itself; the new value is used at the next render.
        /// </summary>
        public Pen MarkerPen
        {
            get => (Pen)this.GetValue(MarkerPenProperty);
            set => this.SetValue(MarkerPenProperty, value);
        }

        public Pen DisplayWindowsPen
        {
            get=> (Pen) this.GetValue(DisplayWindowsPenProperty);
            set=> SetValue(DisplayWindowsPenProperty, value);
        }

        public Brush SelectionBrush
        {
            get => (Brush)this.GetValue(SelectionBrushProperty);
            set => this.SetValue(SelectionBrushProperty, value);
        }

        public Brush DisplayWindowsBrush
        {
            get => (Brush)GetValue(DisplayWindowsBrushProperty);
            set => SetValue(DisplayWindowsBrushProperty, value);
        }
        #endregion
        #region *** Methods - Drawing ***

        private void RenderSelection(DrawingContext dc, TimeInterval selection)
        {
            // An empty or negative selection, or a null brush, draws nothing; a zero Viewport
            // isn't checked here, but TimeToScreen then returns 0 for both ends, which gives a
            // zero-width rectangle.
            if (selection.Length <= TimeSpan.Zero || this.SelectionBrush == null)
            {
                return;
            }

            // Example: Viewport Begin 10 s, Length 4 s and 400 px width give 100 px per second
            // from a left edge of 8 s, so a selection from 9 s to 9.5 s covers x 100 to 150;
            // positions outside the control aren't clipped here.
            double begin = this.TimeToScreen(selection.Begin);
            double end = this.TimeToScreen(selection.End);
            Rect rect = new Rect(begin, 0, end - begin, this.ActualHeight);

            dc.DrawRectangle(this.SelectionBrush, null, rect);
        }

        private void RenderDisplayWindows(DrawingContext dc, TimeInterval displayWindows)
        {
            // Only a positive length is drawn.
            if (displayWindows.Length <= TimeSpan.Zero)
                return;

            var begin = TimeToScreen(displayWindows.Begin);
            var end = TimeToScreen(displayWindows.End);

            Rect rect = new Rect(begin, 0, end - begin, this.ActualHeight);
            // Both full-height edge lines are drawn before the fill, so the fill is layered above
            // them.
            dc.DrawLine(DisplayWindowsPen, new Point(begin, 0), new Point(begin, this.ActualHeight));
            dc.DrawLine(DisplayWindowsPen, new Point(end, 0), new Point(end, this.ActualHeight));
            dc.DrawRectangle(DisplayWindowsBrush, null, rect);
        }

        private void RenderLine(DrawingContext dc, TimeSpan time, Pen pen)
        {
            // Without a Viewport there is no scale, so the marker is skipped.
            if (this.Viewport == TimeInterval.Zero)
            {
                return;
            }

            double x = this.TimeToScreen(time);

            // The line is drawn only strictly inside the control: a time exactly at the left edge
            // (x = 0) or the right edge is skipped, as is any time outside the visible span or a
            // null pen.
            if (x > 0 && x < this.ActualWidth && pen != null)
            {
                dc.DrawLine(pen,
                    new Point(x, 0),
                    new Point(x, this.ActualHeight));
            }
        }

        /// <summary>
        /// Converts a time into a screen coordinate
        /// </summary>
        private double TimeToScreen(TimeSpan seconds)
        {
            // A zero-length Viewport is rejected because zoom would divide by zero; both that case
            // and TimeInterval.Zero map every time to pixel 0.
            if (this.Viewport == TimeInterval.Zero || this.Viewport.Length == TimeSpan.Zero)
            {
                return 0;
            }

            // zoom is pixels per second, and timeBegin is the time at the left edge, half a length
            // before Viewport.Begin.
            double zoom = this.ActualWidth / this.Viewport.Length.TotalSeconds;
            TimeSpan timeBegin = this.Viewport.Begin - (this.Viewport.Length / 2.0);

            // Multiplying the TimeSpan offset by zoom and taking TotalSeconds gives the offset in
            // seconds times pixels per second, which is the pixel x.
            return ((seconds - timeBegin) * zoom).TotalSeconds;
        }

        #endregion
    }
}
