/*
 * Draws one video track as a small filled bar inside a horizontal overview strip. All six
 * dependency properties share one change callback that invalidates the visual, so a change to the
 * track, viewport, timeline, row index or brushes leads to a fresh OnRender. OnRender maps the
 * track's time span onto the control's width, where the full width covers the timeline widened by
 * half the viewport on each side, then places the bar in a row chosen by YIndex.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra;

namespace MiveLia.Modules.VideoTrack.Controls
{
    internal partial class VideoTrackOverview : UserControl
    {
        /// <summary>
        /// Row number for the bar; OnRender spaces rows 10 px apart.
        /// </summary>
        public static readonly DependencyProperty YIndexProperty =
            DependencyProperty.Register(nameof(YIndex), typeof(int), typeof(VideoTrackOverview), new PropertyMetadata(-1, VisualPropertyChanged));

        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register(nameof(Track), typeof(TimeInterval), typeof(VideoTrackOverview), new PropertyMetadata(TimeInterval.Zero, VisualPropertyChanged));

        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(VideoTrackOverview), new PropertyMetadata(TimeInterval.Zero, VisualPropertyChanged));

        public static readonly DependencyProperty TimelineProperty =
            DependencyProperty.Register(nameof(Timeline), typeof(TimeInterval), typeof(VideoTrackOverview), new PropertyMetadata(TimeInterval.Zero, VisualPropertyChanged));

        public static readonly DependencyProperty LabelBorderBrushProperty =
            DependencyProperty.Register(nameof(LabelBorderBrush), typeof(Brush), typeof(VideoTrackOverview), new PropertyMetadata(VisualPropertyChanged));

        public static readonly DependencyProperty LabelFillBrushProperty =
            DependencyProperty.Register(nameof(LabelFillBrush), typeof(Brush), typeof(VideoTrackOverview), new PropertyMetadata(VisualPropertyChanged));

        public VideoTrackOverview()
        {
            InitializeComponent();
        }

        public int YIndex
        {
            get => (int)GetValue(YIndexProperty);
            set => SetValue(YIndexProperty, value);
        }

        public TimeInterval Track
        {
            get => (TimeInterval)GetValue(TrackProperty);
            set => SetValue(TrackProperty, value);
        }

        public TimeInterval Viewport
        {
            get => (TimeInterval)GetValue(ViewportProperty);
            set => SetValue(ViewportProperty, value);
        }

        public TimeInterval Timeline
        {
            get => (TimeInterval)GetValue(TimelineProperty);
            set => SetValue(TimelineProperty, value);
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

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Half the viewport length is added before the timeline start and after its end.
            // Example: a timeline from 0 to 100 s with a 20 s viewport gives a mapped range of -10
            // s to 110 s, 120 s in all.
            var timelineBegin = -Viewport.Length / 2 + Timeline.Begin;
            var timelineEnd = Viewport.Length / 2 + Timeline.End;

            // Pixels per second. With a width of 600 this is 5, so a track from 10 s to 20 s gives
            // start (10 + 10) * 5 = 100 and end 100 + 10 * 5 = 150, each truncated to whole
            // pixels.
            var scaling = ActualWidth / (timelineEnd - timelineBegin).TotalSeconds;
            var start = (int)((Track.Begin - timelineBegin).TotalSeconds * scaling);
            var end = (int)(start + Track.Length.TotalSeconds * scaling);

            // Checked after the arithmetic above, so a zero width still runs the division but
            // draws nothing.
            if (ActualWidth <= 0)
                return;

            // A negative end means the bar lies wholly left of the strip.
            if (end < 0)
                return;

            // Rows sit 10 px apart with a 2 px top margin, leaving 2 px between the 8 px high
            // bars.
            var y = YIndex * 10 + 2;
            // Wraps rows back into the strip height. With ActualHeight 30 the modulus is 22, so
            // index 2 (y 22) lands at 0. A height of 8 makes the modulus zero, so the row sits at 0.
            var wrap = (int)ActualHeight - 8;
            y = wrap != 0 ? y % wrap : 0;
            var rect = new Rect(start, y, end - start, 8);
            // The pen has zero thickness, so it adds no outline width and the bar covers only the
            // rect.
            var pen = new Pen(LabelBorderBrush, 0);
            drawingContext.DrawRectangle(LabelFillBrush, pen, rect);
        }
    }
}
