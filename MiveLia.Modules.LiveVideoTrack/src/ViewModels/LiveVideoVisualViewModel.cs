/*
 * Feeds the video window with the latest frame from the live repository and with bounding boxes
 * from the first bounding box track on the timeline. The constructor subscribes to new frames and
 * to changes of the timeline's track list, and each list change moves the stream data subscription
 * from the old bounding box track to the current one. The first scan happens only when the track
 * list changes. Each batch of boxes replaces BoundingBoxes and restarts a 100 ms timer, whose tick
 * clears them, so boxes disappear about 100 ms after the last batch.
 */
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Wpf;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;

namespace MiveLia.Modules.LiveVideoTrack.ViewModels;

internal class LiveVideoVisualViewModel : BindableTracked, ITrackVisualizer
{
    private readonly LiveVideoTrackViewModel _track;
    private ImageSource? _videoFrame;
    private bool _visible;
    private DispatcherTimer? _resetBboxesTimer;
    private IBoundingBoxViewModel? _boundingBoxTrack;

    public LiveVideoVisualViewModel(LiveVideoTrackViewModel track)
    {
        _track = track;
        _track.Repository.NewFrame += Repository_NewFrame;
        _track.Timeline.TracksCollectionChanged += Timeline_TracksCollectionChanged;
        _resetBboxesTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(100)
        };
        _resetBboxesTimer.Tick += (_, _) =>
        {
            // The timer is not stopped here, so it keeps ticking every 100 ms and reissuing an
            // empty array until a new batch stops it.
            BoundingBoxes = Enumerable.Empty<DrawableBoundingBox>().ToArray();
            RaisePropertyChanged(nameof(BoundingBoxes));
        };
    }

    private void Repository_NewFrame(object? sender, ImageSource e)
    {
        VideoFrame = e;
    }

    private void Timeline_TracksCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ScanBoundingBoxTracks();
    }

    private void ScanBoundingBoxTracks()
    {
        // Only the first bounding box track found is used; others are ignored.
        var videoTrack = _track.Timeline.Tracks.OfType<IBoundingBoxViewModel>().FirstOrDefault();
        if (_boundingBoxTrack != null)
        {
            // Unsubscribing from the previous track first keeps a track that is found again from
            // getting a second handler.
            _boundingBoxTrack.Repository.OnStreamData -= BoundingBoxData;
        }
        _boundingBoxTrack = videoTrack;
        if (videoTrack != null)
        {
            videoTrack.Repository.OnStreamData += BoundingBoxData;
        }
    }

    private void BoundingBoxData(object? sender, ReadOnlyMemory<Brirotra.TimeCoded<IBoundingBoxLabel>> e)
    {
        // Stopping then starting resets the countdown, so the clear happens 100 ms after the
        // latest batch rather than the first.
        _resetBboxesTimer!.Stop();
        BoundingBoxes = e.ToArray().Select(x => x.Value).Select(x => new DrawableBoundingBox(Colors.Red, x.Text, x.Confidence, x.X, x.Y, x.Width, x.Height)).ToArray();
        RaisePropertyChanged(nameof(BoundingBoxes));
        _resetBboxesTimer.Start();
    }

    public string Name => "Video Window";
    public ITrackViewModel Track => _track;

    [ReadOnly(true)]
    [Browsable(false)]
    public bool Visible
    {
        get => _visible;
        set => SetProperty(ref _visible, value);
    }

    /// <summary>
    /// A plain property, so each writer raises the change notification itself.
    /// </summary>
    public DrawableBoundingBox[]? BoundingBoxes { get; set; }

    public ImageSource? VideoFrame
    {
        get => _videoFrame;
        set => SetProperty(ref _videoFrame, value);
    }
}
