/*
 * Draws a video track as a labelled block on a timeline strip. All four dependency properties
 * share a callback that invalidates the visual, so a change to the interval, range or brushes
 * triggers OnRender. OnRender converts the track's begin and end through TimeToScreen and draws a
 * full-height rectangle between them. When the block is wide enough, it also draws a "Video" label
 * whose FormattedText GetText keeps in _cachedText between renders.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra;

namespace MiveLia.Modules.VideoTrack.Controls
{
    internal partial class VideoTrackTimeline : UserControl
    {
        public static readonly DependencyProperty TrackIntervalProperty =
            DependencyProperty.Register(nameof(TrackInterval), typeof(TimeInterval), typeof(VideoTrackTimeline), new PropertyMetadata(TimeInterval.Zero, VisualPropertyChanged));

        public static readonly DependencyProperty TotalRangeProperty =
            DependencyProperty.Register(nameof(TotalRange), typeof(TimeInterval), typeof(VideoTrackTimeline), new PropertyMetadata(TimeInterval.Zero, VisualPropertyChanged));

        public static readonly DependencyProperty LabelBorderBrushProperty =
            DependencyProperty.Register(nameof(LabelBorderBrush), typeof(Brush), typeof(VideoTrackTimeline), new PropertyMetadata(VisualPropertyChanged));

        public static readonly DependencyProperty LabelFillBrushProperty =
            DependencyProperty.Register(nameof(LabelFillBrush), typeof(Brush), typeof(VideoTrackTimeline), new PropertyMetadata(VisualPropertyChanged));

        private FormattedText _cachedText;

        public VideoTrackTimeline()
        {
            InitializeComponent();
        }

        public TimeInterval TrackInterval
        {
            get => (TimeInterval)GetValue(TrackIntervalProperty);
            set => SetValue(TrackIntervalProperty, value);
        }

        public TimeInterval TotalRange
        {
            get => (TimeInterval)GetValue(TotalRangeProperty);
            set => SetValue(TotalRangeProperty, value);
        }

        public Brush LabelBorderBrush
        {
            get => (Brush)GetValue(LabelBorderBrushProperty);
            set => SetValue(LabelBorderBrushProperty, value);
        }

        public Brush LabelFillBrush
        {
            get => (Brush)GetValue(LabelFillBrushProperty);
            set => SetValue(LabelFillBrushProperty, value);
        }

        private static void VisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateVisual();
        }

        /// <summary>
        /// Clamps the width to 31 px and builds a new FormattedText only when the cached one
        /// differs in text or clamped width, so any block 43 px or wider (31 + 12) reuses one
        /// object. Font settings come from the control's own font properties and Foreground.
        /// </summary>
        private FormattedText GetText(string text, double maxWidth)
        {
            maxWidth = Math.Min(maxWidth, 31);

            if (!(_cachedText?.Text == text && _cachedText?.MaxTextWidth == maxWidth))
            {
                var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                _cachedText = new FormattedText("Video", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, FontSize, Foreground, 1);
                _cachedText.MaxTextWidth = maxWidth;
                // One line only, so the label never wraps inside the block.
                _cachedText.MaxLineCount = 1;
            }

            return _cachedText;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A track or range still at its TimeInterval.Zero default draws nothing.
            if (TrackInterval == TimeInterval.Zero || TotalRange == TimeInterval.Zero)
                return;

            var start = TimeToScreen(TrackInterval.Begin);
            var end = TimeToScreen(TrackInterval.End);

            if (end < 0)
                return;

            var rect = new Rect(start, 0, end - start, ActualHeight);
            var pen = new Pen(LabelBorderBrush, 2);
            drawingContext.DrawRectangle(LabelFillBrush, pen, rect);

            // 12 px are reserved as 6 px padding on each side of the label, matching the start + 6
            // offset below; the label is also skipped when the block starts at or left of x 0.
            if (rect.Width - 12 > 0)
            {
                var text = GetText("Video", rect.Width - 12);
                if (start > 0)
                    drawingContext.DrawText(text, new Point(start + 6, 3));
            }
        }

        /// <summary>
        /// The strip's left edge is half a range length before TotalRange.Begin, and its width
        /// spans one range length. Example: Begin 100 s, length 40 s and width 400 give 10 px/s and
        /// an origin of 80 s, so 90 s maps to 100 px and 110 s maps to 300 px.
        /// </summary>
        private double TimeToScreen(TimeSpan time)
        {
            // Avoids dividing by a zero length; every time then maps to x 0.
            if (TotalRange.Length == TimeSpan.Zero)
                return 0;

            var pixelWidth = ActualWidth / TotalRange.Length.TotalSeconds;
            var begin = TotalRange.Begin - TotalRange.Length / 2;
            return (time - begin).TotalSeconds * pixelWidth;
        }
    }
}
