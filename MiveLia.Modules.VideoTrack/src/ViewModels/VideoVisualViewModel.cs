/*
 * Visualizer entry that links the "Video Window" to its video track; Visible is a change-notifying
 * flag hidden from property browsing by Browsable(false) and marked read-only there.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf;
using Prism.Mvvm;
using System.ComponentModel;

namespace MiveLia.Modules.VideoTrack.ViewModels;

internal class VideoVisualViewModel : 
    BindableTracked, ITrackVisualizer
{
    private bool _visible;
    private readonly VideoTrackViewModel _track;

    public string Name { get { return "Video Window"; } }

    public ITrackViewModel Track 
    { 
        get { return _track; } 
    }

    [ReadOnly(true)]
    [Browsable(false)]
    public bool Visible
    {
        get { return _visible; }
        set { SetProperty(ref _visible, value); }
    }

    public VideoVisualViewModel(VideoTrackViewModel track)
    {
        _track = track;
    }
}
