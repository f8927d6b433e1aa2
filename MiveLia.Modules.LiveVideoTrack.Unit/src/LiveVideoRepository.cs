/*
 * Read-only repository behind a live video preview track. Each frame given to RegisterNewFrame
 * goes to NewFrame subscribers and extends the track interval. Interval changes are announced
 * through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;

namespace MiveLia.Modules.LiveVideoTrack.Unit;

/// <summary>
///     Repository for life video track, it is read only and represents a video that
///     is persisted to file after the capture is finished.
///     </summary>
internal class LiveVideoRepository : ILiveVideoTrackRepository
{
    private TimeInterval _trackInterval;
    private RepositoryMode _mode;

    public string TrackName { get; set; }

    public string SaveDescription { get; }

    public string PayloadStreamFormat { get; }

    public TimeInterval TrackInterval
    {
        get
        {
            return _trackInterval;
        }
        protected set
        {
            // Notifies only on a real change, so an unchanged length raises no event.
            if (_trackInterval != value)
            {
                _trackInterval = value;
                RaisePropertyChanged(nameof(TrackInterval));
            }
        }
    }

    public Shape Shape { get; }

    public RepositoryMode Mode => _mode;

    public bool FullPayloadScanNeeded => false;

    public bool PayloadFileNotFound => false;

    public TimeCodedType TimeCodedType => TimeCodedType.OnlyOffset;

    public event EventHandler<System.Windows.Media.ImageSource> NewFrame;

    public LiveVideoRepository(string trackName, Shape shape, double frequency, bool persist)
    {
        TrackName = trackName;
        Shape = shape;
        // Persisting captures gives writable mode; otherwise the track stays preview-only.
        _mode = persist ? RepositoryMode.Writable : RepositoryMode.PreviewOnly;
    }

    public bool CheckPayloadHash() { throw new NotSupportedException(); }
    public void Dispose() { }
    public void RemoveTrack() { }
    public void ScanPayload() { }

    public void RegisterNewFrame(System.Windows.Media.ImageSource image, TimeSpan timestamp, TimeSpan frameDuration)
    {
        // Subscribers get the image on the calling thread, which in this module is the UI
        // dispatcher.
        NewFrame?.Invoke(this, image);

        // The interval keeps its start and takes its Length from the newest frame's start time. A
        // frame at 2.0 s with 40 ms duration gives a Length of 2.0 s.
        TrackInterval = TrackInterval with { Length = timestamp };
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    #endregion
}
