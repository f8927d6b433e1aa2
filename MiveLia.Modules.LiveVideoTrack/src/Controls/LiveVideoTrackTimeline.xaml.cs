/*
 * Draws this track's span as a filled, bordered rectangle scaled to the control's width, with a
 * "Video" label inside when there is room. The four dependency properties all share one change
 * callback that invalidates the visual, so any change to the interval, range or brushes makes WPF
 * call OnRender again. OnRender converts the interval's begin and end to x positions through
 * TimeToScreen, which maps TotalRange.Begin to the horizontal middle of the control. The label's
 * FormattedText comes from GetText, which reuses the last one built while text and width stay the
 * same.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra;

namespace MiveLia.Modules.LiveVideoTrack.Controls;

internal partial class LiveVideoTrackTimeline : UserControl
{
    public LiveVideoTrackTimeline()
    {
        InitializeComponent();
    }

    #region Visual Dependency Properties

    /// <summary>
    /// Defines the interval of this track (in relation to media start time) in a TimelineControl
    /// </summary>
    public static readonly DependencyProperty TrackIntervalProperty =
        DependencyProperty.Register(nameof(TrackInterval), typeof(TimeInterval), typeof(LiveVideoTrackTimeline), new PropertyMetadata(
            TimeInterval.Zero, VisualPropertyChanged));

    /// <summary>
    /// Defines the total range of TimelineControl
    /// </summary>
    public static readonly DependencyProperty TotalRangeProperty =
        DependencyProperty.Register(nameof(TotalRange), typeof(TimeInterval), typeof(LiveVideoTrackTimeline), new PropertyMetadata(
            TimeInterval.Zero, VisualPropertyChanged));

    public static readonly DependencyProperty LabelBorderBrushProperty =
        DependencyProperty.Register(nameof(LabelBorderBrush), typeof(Brush), typeof(LiveVideoTrackTimeline), new PropertyMetadata(VisualPropertyChanged));

    public static readonly DependencyProperty LabelFillBrushProperty =
        DependencyProperty.Register(nameof(LabelFillBrush), typeof(Brush), typeof(LiveVideoTrackTimeline), new PropertyMetadata(VisualPropertyChanged));

    /// <summary>
    /// Last label built by GetText, keyed only on its text and capped width, so a change of font or
    /// foreground alone does not rebuild it.
    /// </summary>
    private FormattedText? _cachedText;

    /// <summary>
    /// Shared by all four properties; only asks for a redraw and does no other work.
    /// </summary>
    private static void VisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((UIElement)d).InvalidateVisual();
    }

    #endregion

    #region OnRender

    private FormattedText GetText(string text, double maxWidth)
    {
        // Capping before the cache compare means every width above 1024 maps to the same key: a
        // 2000 px rectangle gives 1988, then 1024, and a later 1500 px one still hits the cache.
        maxWidth = Math.Min(maxWidth, 1024d);
        if (_cachedText?.Text == text &&
            _cachedText?.MaxTextWidth == maxWidth)
        {
            return _cachedText;
        }

        var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        _cachedText = new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            FontSize,
            Foreground,
            1.0d)      
        {
            MaxTextWidth = maxWidth,
            MaxLineCount = 1
        };

        return _cachedText;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // Check if there's anything to do at all.
        if (TrackInterval == TimeInterval.Zero ||
            TotalRange == TimeInterval.Zero)
        {
            return;
        }
        
        // Calculate screen position from time
        var x1 = TimeToScreen(TrackInterval.Begin);
        var x2 = TimeToScreen(TrackInterval.End);

        // Not visible ...
        if (x2 < 0)
        {
            return;
        }

        var rectWave = new Rect(x1, 0, x2 - x1, ActualHeight);
        // The border is 2 px wide, centred on the rectangle's edge.
        var pen = new Pen(LabelBorderBrush, 2.0);
        
        drawingContext.DrawRectangle(LabelFillBrush, pen, rectWave);

        // 12 px leaves 6 px padding on each side of the label, so a rectangle of 12 px or less
        // gets no text.
        if (rectWave.Width - 12 > 0)
        {
            var fText = GetText("Video", rectWave.Width - 12);
            // The label is drawn only when the rectangle's left edge lies right of the control's
            // left edge; an interval that starts off screen shows just the rectangle.
            if (x1 > 0)
            {
                drawingContext.DrawText(fText, new Point(x1 + 6, 3));
            }
           
        }
    }
    #endregion
    
    #region Internal helpers
    /// <summary>
    /// Translates a TimeSpan into a position relative to the TimelineControl control
    /// </summary>
    /// <param name="time">The timespan to translate into coordinates</param>
    /// <returns>A double representing the translated coordinate</returns>
    private double TimeToScreen(TimeSpan time)
    {
        // Guards the division below, which would otherwise give an infinite or undefined scale.
        if (TotalRange.Length == TimeSpan.Zero)
        {
            return 0;
        }
        // Pixels per second across the whole range, for example 600 px over a 20 s range gives 30.
        var mul = (ActualWidth / TotalRange.Length.TotalSeconds);
        // Time at the control's left edge, half a range length before Begin; with Begin 10 s and
        // length 20 s this is 0 s, so 5 s maps to 150 px and 10 s to 300 px, the middle.
        var firstVisible = TotalRange.Begin - TotalRange.Length / 2;
        return (time - firstVisible).TotalSeconds * mul;
    }

    #endregion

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

}
