/*
 * Timeline track view model over a live video repository. It hands the repository to the base
 * class, keeps a typed copy, and sets its height to 180 when the repository reports an error and
 * 30 otherwise, repeating that choice after every payload scan. It adds exactly one visualizer.
 * Clock registration, payload creation and saving do nothing, and resizing is turned off.
 */
using System.ComponentModel;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;

namespace MiveLia.Modules.LiveVideoTrack.ViewModels;

internal class LiveVideoTrackViewModel : TrackViewModelBase, IVideoTrackTrackViewModel
{
    public LiveVideoTrackViewModel(ITimelineViewModel timeline, ILiveVideoTrackRepository dataRepository, IPropertiesService propertiesService)
        : base(timeline, dataRepository, propertiesService)
    {
        Repository = dataRepository ?? throw new ArgumentNullException(nameof(dataRepository));
        Height = RepositoryHasError ? 180 : 30;
        // Must follow the Repository assignment, since the visualizer's constructor subscribes to
        // Repository.NewFrame straight away.
        Visualizers.Add(new LiveVideoVisualViewModel(this));
    }

    public ILiveVideoTrackRepository Repository { get; }

    /// <summary>
    /// Listed under the Track category in the properties view and always zero.
    /// </summary>
    [Category("Track")]
    public TimeSpan Offset => TimeSpan.Zero;

    public override void RegisterTimelineWithClockService()
    {
        
    }

    public override void ScanPayload()
    {
        base.ScanPayload();

        // Recomputed here because the base scan can change RepositoryHasError.
        Height = RepositoryHasError ? 180 : 30;
    }

    public override void CreatePayload(ITrackEntity entity, ISessionFileContext context, params object[] args)
    {
        
    }

    public override bool CanResize => false;

    public override void SavePayload()
    {
        
    }
}
