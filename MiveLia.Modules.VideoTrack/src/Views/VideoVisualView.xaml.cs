/*
 * Code-behind for the video window, exposing Offset and Clock dependency properties for binding.
 * When Clock is set, its change callback unwraps the TrackClock and hands its Native object to the
 * MediaElement, so the element plays under that clock. Offset defaults to TimeSpan.Zero, and its
 * change callback is routed from the static handler to an instance method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MiveLia.Modules.Timeline.Api;

namespace MiveLia.Modules.VideoTrack.Views;

/// <summary>
/// Interaction logic for VideoVisualView.xaml
/// </summary>
internal partial class VideoVisualView
{
    public VideoVisualView()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(TimeSpan), typeof(VideoVisualView), new PropertyMetadata(TimeSpan.Zero, OnOffsetChanged));
    public TimeSpan Offset 
    { 
        get => (TimeSpan)GetValue(OffsetProperty);
        set => SetValue(OffsetProperty, value);
    }

    private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((VideoVisualView)d).OnOffsetChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
    }

    private void OnOffsetChanged(TimeSpan oldValue, TimeSpan newValue)
    {
    }

    public static readonly DependencyProperty ClockProperty = DependencyProperty.Register("Clock", typeof(TrackClock), typeof(VideoVisualView), new PropertyMetadata(null, OnClockChanged));
    public MediaClock? Clock 
    {
        get => (MediaClock)GetValue(ClockProperty);
        set => SetValue(ClockProperty, value);
    }

    private static void OnClockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as VideoVisualView)!.OnClockChanged(e.NewValue as TrackClock);
    }

    private void OnClockChanged(TrackClock? clock)
    {
        // A cleared clock returns early, leaving the MediaElement on the clock it already had.
        if (clock is null)
        {
            return;
        }

        // The as-cast assigns null when Native is not a MediaClock, which detaches the element
        // from any clock.
        MediaElement.Clock = clock.Native as MediaClock;
    }
}
