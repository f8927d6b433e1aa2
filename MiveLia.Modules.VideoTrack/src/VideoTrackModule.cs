/*
 * Registers the video track type with the host. On initialization it applies the one-time settings
 * upgrade, adds the module's XAML resources, subscribes to the timeline service's track-creation
 * event and publishes a track template that names the new-track dialog, which RegisterTypes
 * registers under that same key. When the timeline later asks for a view model, CreateTrack
 * supplies a VideoTrackViewModel for video repositories only.
 */
using System;
using MiveLia.Modules.VideoTrack.ViewModels;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.VideoTrack.ViewModels.Dialogs;
using MiveLia.Modules.VideoTrack.Views;
using MiveLia.Modules.VideoTrack.Views.Dialogs;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.VideoTrack;

[Module(ModuleName = "VideoTrackModule")]
[ModuleDependency("TimelineModule")]
public class VideoTrackModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // UpgradeRequired defaults to True, so Upgrade pulls forward previously saved user
        // settings on the first run with a fresh settings file; the flag is then saved as false so
        // later starts skip it.
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }

        var resourceService = containerProvider.Resolve<IResourceService>();
        resourceService.AddResource("/Resources/ImplicitTemplates.xaml");

        var timelineManager = containerProvider.Resolve<ITimelineService>();
        timelineManager.OnCreateTrack += CreateTrack;
        // CreateTrackDialog must be the exact name passed to RegisterDialog in RegisterTypes, or
        // the timeline cannot open the dialog for this template.
        timelineManager.TrackTemplates.Add(
            new TrackTemplate
            {
                Name = "Video Track",
                Description =
                    "A synchronized video track to help with labeling.\nSupported files extensions: .mp4 .avi",
                DefaultTrackName = "video",
                DisplayPath = "/Video Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png", "MiveLia.Wpf"),
                CreateTrackDialog = "MiveLia/Modules/VideoTrack/Dialogs/NewVideoTrackDialog",
            });
        Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));

        return;
    }

    private void CreateTrack(object? sender, CreateTrackEventArgs e)
    {
        // Only an IVideoTrackRepository is handled; for any other repository e.ViewModel is left
        // as it was, so other handlers can supply it.
        switch (e.TrackRepository)
        {
            case IVideoTrackRepository video:
                e.ViewModel = new VideoTrackViewModel(e.Timeline, video, MiveLia.Modules.PropertiesTool.Api.Services.PropertiesService);
                break;
        }
    }

    public void RegisterTypes(IContainerRegistry container)
    {
        container.RegisterDialog<NewVideoTrackDialog, NewVideoTrackViewModel>("MiveLia/Modules/VideoTrack/Dialogs/NewVideoTrackDialog");
    }
}
