/*
 * Wraps a video track for the timeline's overview scroller, exposing the track and a
 * change-notifying DisplayIndex; HasDisplayIndex always reports that an index is present.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf;
using Prism.Mvvm;

namespace MiveLia.Modules.VideoTrack.ViewModels;

internal class ScrollerOverviewViewModel: BindableBase, ITrackOverview
{
    private int _displayIndex;

    public VideoTrackViewModel Track { get; }

    public ScrollerOverviewViewModel(VideoTrackViewModel track)
    {
        Track = track;
    }

    public int DisplayIndex
    {
        get { return _displayIndex; }
        set { SetProperty(ref _displayIndex, value); }
    }

    public bool HasDisplayIndex => true;
}
