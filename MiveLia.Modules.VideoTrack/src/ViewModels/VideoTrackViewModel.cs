/*
 * Timeline view model for a video track, built on TrackViewModelBase with the video repository as
 * its data source. The repository supplies the video URI and the offset. Setting Offset writes it
 * back, marks the metadata modified and asks the clock service to update the timeline, and
 * RegisterTimelineWithClockService passes the source and offset to that service. The constructor
 * adds one video visualizer and an overview-scroller model, and CreatePayload copies the video
 * file next to the session file for local entities.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Context;
using MiveLia.Wpf;
using Prism.Mvvm;

namespace MiveLia.Modules.VideoTrack.ViewModels;

internal class VideoTrackViewModel :
    TrackViewModelBase, IVideoTrackTrackViewModel
{
    // ReSharper disable once InconsistentNaming
    private readonly IVideoTrackRepository _dataRepository;

    [Category("Track")]
    [DisplayName("Video Source")]
    [Obfuscation(Exclude = true)]
    public Uri? VideoSource => _dataRepository?.GetVideoSource();

    [Category("Track")]
    public TimeSpan Offset
    {
        get { return _dataRepository.Offset; }
        set
        {
            // An unchanged value returns early, so no modified flag is set and no clock update is
            // triggered.
            if (_dataRepository.Offset != value)
            {
                _dataRepository.Offset = value;
                MetaModified = true;
                // Update offset of the media element
                Timeline.ClockService.UpdateTimeline(this);
            }
        }
    }
    public VideoTrackViewModel(
        ITimelineViewModel timeline, 
        IVideoTrackRepository dataRepository,
        IPropertiesService propertiesService)
        : base(timeline, dataRepository, propertiesService)
    {
        _dataRepository = dataRepository ?? throw new ArgumentNullException(nameof(dataRepository));
        // The track is 180 high when the repository reports an error and 30 otherwise; ScanPayload
        // applies the same rule again because it reads the error state after scanning.
        Height = RepositoryHasError ? 180 : 30;

        Visualizers.Add(new VideoVisualViewModel(this));
        OverviewScroller = new ScrollerOverviewViewModel(this);
    }

    public override void RegisterTimelineWithClockService()
    {
        Timeline.ClockService.RegisterTimeline(this, VideoSource, Offset);
    }

    public override void ScanPayload()
    {
        base.ScanPayload();
        Height = RepositoryHasError ? 180 : 30;
    }

    public override void CreatePayload(ITrackEntity entity, ISessionFileContext context, params object[] args)
    {
        if (entity is ILocalTrackEntity localEntity)
        {
            var filename = localEntity.FileName;

            // The copy goes to the session file's directory under the entity's file name; nothing
            // is copied if either path is missing.
            var directory = Path.GetDirectoryName(context.FilePath);
            var fileToCopyPath = this.VideoSource?.AbsolutePath;

            if (directory is null || fileToCopyPath is null)
            {
                return;
            }

            // AbsolutePath is percent-escaped, so "My%20Clip.mp4" is unescaped to "My Clip.mp4"
            // before File.Copy, which throws if the target already exists.
            fileToCopyPath = Uri.UnescapeDataString(fileToCopyPath);
            var path = Path.Combine(directory, filename);
            File.Copy(fileToCopyPath, path);
        }
    }

    public override bool CanResize => false;

    public override void SavePayload()
    {
    }
}
