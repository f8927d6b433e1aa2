/*
 * Code-behind for the video window view, declaring Offset and Clock dependency properties. Each
 * property's static change callback forwards to an instance method whose body is empty, so setting
 * either one just stores the value for bindings. The Clock callback passes on the new value only
 * when it is a TrackClock and null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using MiveLia.Modules.Timeline.Api;
using Brirotra;

namespace MiveLia.Modules.LiveVideoTrack.Views;

internal partial class LiveVideoVisualView : UserControl
{
    public LiveVideoVisualView()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty OffsetProperty =
        DependencyProperty.Register(nameof(Offset), typeof(TimeSpan), typeof(LiveVideoVisualView),
            new PropertyMetadata(TimeSpan.Zero, OnOffsetChanged));

    /// <summary>
    /// A direct cast, so this callback expects the owner to be a LiveVideoVisualView and Offset
    /// values to be TimeSpan.
    /// </summary>
    private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LiveVideoVisualView)d).OnOffsetChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
    }

    private void OnOffsetChanged(TimeSpan oldValue, TimeSpan newValue)
    {
    }

    public TimeSpan Offset
    {
        get => (TimeSpan)GetValue(OffsetProperty);
        set => SetValue(OffsetProperty, value);
    }

    public static readonly DependencyProperty ClockProperty =
        DependencyProperty.Register(nameof(Clock), typeof(TrackClock), typeof(LiveVideoVisualView),
            new PropertyMetadata(null, OnClockChanged));

    private static void OnClockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as LiveVideoVisualView)?.OnClockChanged(e.NewValue as TrackClock);
    }

    private void OnClockChanged(TrackClock? clock)
    {
    }

    public System.Windows.Media.MediaClock? Clock
    {
        get => (System.Windows.Media.MediaClock?)GetValue(ClockProperty);
        set => SetValue(ClockProperty, value);
    }
}
