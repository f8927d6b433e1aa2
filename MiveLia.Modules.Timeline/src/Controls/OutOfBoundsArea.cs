using System;
using System.Windows;
using System.Windows.Media;
using Brirotra;
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Controls
{
    /// <summary>
    /// The out-of-bounds widget overlaying the timeline and marks the given time intervals as not in bounds (valid).
    /// Draws an overlay which is to be drag. Other behaviours are done separately.
    /// </summary>
    internal partial class OutOfBoundsArea : UserControl
    {
        #region *** Fields, Style resources ***

        /// <summary>
        /// The brush to visualize the out-of-bounds overlay.
        /// </summary>
        private Brush _brush;

        #endregion

        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="OutOfBoundsArea"/> class.
        /// </summary>
        public OutOfBoundsArea()
        {
            // The Stripes resource must resolve here; FindResource throws when the key cannot be
            // found.
            this.InitializeComponent();

            this._brush = (Brush)this.FindResource("Stripes") ?? throw new ArgumentNullException();
        }

        #endregion

        #region *** Properties - Dependency ***

        /// <summary>
        /// Identifies the <see cref="Viewport"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(OutOfBoundsArea), new PropertyMetadata(TimeInterval.Zero, Viewport_PropertyChanged));
        private static void Viewport_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OutOfBoundsArea)d).InvalidateVisual();
        }
        public TimeInterval Viewport { get=>(TimeInterval)GetValue(ViewportProperty); set => SetValue(ViewportProperty, value); }

        /// <summary>
        /// Identifies the <see cref="Valid"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValidProperty =
            DependencyProperty.Register(nameof(Valid), typeof(TimeInterval), typeof(OutOfBoundsArea), new PropertyMetadata(TimeInterval.Zero, Valid_PropertyChanged));
        private static void Valid_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OutOfBoundsArea)d).InvalidateVisual();
        }
        public TimeInterval Valid { get => (TimeInterval)GetValue(ValidProperty); set => SetValue(ValidProperty, value); }

        /// <summary>
        /// Identifies the <see cref="Range"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register(nameof(Range), typeof(TimeInterval), typeof(OutOfBoundsArea), new PropertyMetadata(TimeInterval.Zero, Range_PropertyChanged));
        private static void Range_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OutOfBoundsArea)d).InvalidateVisual();
        }
        public TimeInterval Range { get => (TimeInterval)GetValue(RangeProperty); set => SetValue(RangeProperty, value); }

        /// <summary>
        /// Identifies the <see cref="Color"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Color), typeof(OutOfBoundsArea), new PropertyMetadata(default(Color)));
        public Color Color { get=>(Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        #endregion

        /// <summary>
        /// We draw the out-of-bounds/invalid area.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Zero means no viewport has been set; every conversion would return 0, so nothing is
            // drawn.
            if (this.Viewport == TimeInterval.Zero)
            {
                return;
            }

            this.DrawOutsideLabelOverlay(drawingContext);
        }

        /// <summary>
        /// Draws the out-of-bound/invalid areas and the range, if any.
        /// </summary>
        private void DrawOutsideLabelOverlay(DrawingContext drawingContext)
        {
            // Without a Valid interval there is nothing to mark as out of bounds.
            if (this.Valid == default(TimeInterval)) 
                return;

            var valid = this.Valid;
            var startPos = this.TimeToScreen(valid.Begin);
            // With no Range the stripes start at the control's left edge; otherwise they start
            // where Range begins.
            var displayStart = this.Range == TimeInterval.Zero ? 0 : this.TimeToScreen(this.Range.Begin);
            // Example: width 500 px, Begin 20 s, Length 10 s; Valid beginning at 17 s maps to 100
            // px, so with no Range the stripe covers 0 to 100 px. Nothing is drawn when Valid
            // begins at or left of the edge.
            if (startPos > 0 && displayStart < startPos)
            {
                Rect startRect = new Rect(displayStart, 0, startPos - displayStart, this.ActualHeight);
                drawingContext.DrawRectangle(this._brush, null, startRect);
            }

            valid = this.Valid;
            var endPos = this.TimeToScreen(valid.End);
            // With no Range the stripes run to the right edge; otherwise they end where Range
            // ends.
            var displayEnd = this.Range == TimeInterval.Zero ? this.ActualWidth : this.TimeToScreen(this.Range.End);
            // Shades from the end of Valid to the display end, only when Valid ends before it.
            if (endPos < displayEnd && displayEnd - endPos > 0)
            {
                Rect end = new Rect(endPos, 0, displayEnd - endPos, this.ActualHeight);
                drawingContext.DrawRectangle(this._brush, null, end);
            }
        }

        /// <summary>
        /// Converts a screen coordinate into seconds used by this control.
        /// </summary>
        private double ScreenToTime(double pixel)
        {
            if (this.Viewport == TimeInterval.Zero)
            {
                return 0;
            }

            // Inverse of TimeToScreen; the result is in seconds, not a TimeSpan.
            TimeSpan timePerPixel = this.Viewport.Length / this.ActualWidth;
            TimeSpan begin = this.Viewport.Begin - (this.Viewport.Length / 2);

            return (pixel * timePerPixel + begin).TotalSeconds;
        }

        /// <summary>
        /// Converts a time (seconds) into a screen coordinate.
        /// </summary>
        private double TimeToScreen(TimeSpan time)
        {
            if (this.Viewport == TimeInterval.Zero)
            {
                return 0;
            }

            // Pixels per second. Example: 500 px over 10 s is 50; with Begin 20 s the left edge is
            // 15 s, so 17 s maps to 100 px.
            double zoom = this.ActualWidth / this.Viewport.Length.TotalSeconds;
            double timeBegin = (this.Viewport.Begin - (this.Viewport.Length / 2)).TotalSeconds;

            return (time.TotalSeconds - timeBegin) * zoom;
        }
    }
}
