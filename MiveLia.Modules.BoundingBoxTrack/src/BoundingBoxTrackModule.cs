/*
 * Prism module, loaded after the timeline module, that prepares the module's settings and shell
 * resources and lets bounding-box repositories get a track view model. On initialization it
 * upgrades the user settings when needed, merges this module's implicit templates and then reads
 * the category editors they define into the properties service. It also subscribes to the
 * timeline's track-creation event and starts auto-saving settings.
 */
using System;
using MiveLia.Modules.BoundingBoxTrack.ViewModels;
using MiveLia.Modules.BoundingBoxTrack.Views;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.BoundingBoxTrack;

[Module(ModuleName = "BoundingBoxTrackModule")]
[ModuleDependency("TimelineModule")]
public class BoundingBoxTrackModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // UpgradeRequired defaults to True, so Upgrade pulls earlier user values only on the first
        // run with a fresh user config; clearing and saving the flag stops it from running again.
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }
        var resourceService = containerProvider.Resolve<IResourceService>();
        resourceService.AddResource(@"/Resources/ImplicitTemplates.xaml");

        var propertyService = containerProvider.Resolve<IPropertiesService>();
        // This lookup depends on the dictionary merged just above, so the two steps must stay in
        // this order.
        var categoryEditors = resourceService.FindResource<QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors.CategoryEditorCollection>("CustomCategoryEditors");
        propertyService.RegisterPropertyCategories(categoryEditors);

        var service = containerProvider.Resolve<ITimelineService>();

        service.OnCreateTrack += CreateTrack;

        // Passes a one-second span to the settings auto-save helper.
        Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
    }

    private void CreateTrack(object sender, CreateTrackEventArgs e)
    {
        // Only repositories that stream time-coded bounding-box labels get a view model here; for
        // any other repository, e.ViewModel is left as it was.
        if (e.TrackRepository is IStreamTrackRepository<Brirotra.TimeCoded<IBoundingBoxLabel>> repository)
            e.ViewModel = new BoundingBoxTrackViewModel(e.Timeline, repository,  MiveLia.Modules.PropertiesTool.Api.Services.PropertiesService);
    }


    /// <summary>
    /// Registers nothing; every service this module uses is resolved in OnInitialized.
    /// </summary>
    public void RegisterTypes(IContainerRegistry container)
    {
    }
}
