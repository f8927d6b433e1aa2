/*
 * Prism module that loads after the timeline module and plugs the live video track into it. On
 * initialization it adds the implicit templates resource dictionary and subscribes to the timeline
 * service's track creation event. The handler builds a view model only when the event's repository
 * is a live video repository, and leaves the event untouched otherwise. RegisterTypes registers
 * nothing.
 */
using MiveLia.Track.Repositories;
using Prism.Ioc;
using Prism.Modularity;
using MiveLia.Modules.LiveVideoTrack.ViewModels;
using static MiveLia.Modules.PropertiesTool.Api.Services;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.LiveVideoTrack;

[Module(ModuleName = "LiveVideoTrackModule")]
[ModuleDependency("TimelineModule")]
public class LiveVideoTrackModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        var resourceService = containerProvider.Resolve<IResourceService>();
        resourceService.AddResource("/Resources/ImplicitTemplates.xaml");

        var timelineService = containerProvider.Resolve<ITimelineService>();
        timelineService.OnCreateTrack += CreateTrack;
    }

    private void CreateTrack(object? sender, CreateTrackEventArgs e)
    {
        if (e.TrackRepository is ILiveVideoTrackRepository trackRepository)
        {
            // PropertiesService is the static member brought in by the using static import of the
            // properties tool services.
            e.ViewModel = new LiveVideoTrackViewModel(e.Timeline, trackRepository, PropertiesService);
        }
    }

    public void RegisterTypes(IContainerRegistry container)
    {
    }
}
