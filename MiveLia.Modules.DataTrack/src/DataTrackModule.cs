/*
 * Prism module that loads after the timeline module and adds data tracks to it. On initialization
 * it upgrades stored settings when flagged, merges a resource dictionary and hands its custom
 * property and category editors to the properties service, then adds three track templates to the
 * timeline. Each template names a creation dialog by a string key, and RegisterTypes registers the
 * dialog views under those same keys. CreateTrack handles the timeline's track-creation event and
 * picks a view model by the interface the track repository implements.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using MiveLia.Modules.DataTrack.Properties;
using MiveLia.Modules.DataTrack.ViewModels.Dialogs;
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using MiveLia.Modules.DataTrack.Views.Dialogs;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Windows;

namespace MiveLia.Modules.DataTrack
{
    [Module(ModuleName = "DataTrackModule")]
    [ModuleDependency("TimelineModule")]
    public class DataTrackModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // For some reason the settings hasn't been upgraded automatically across updates.
            // This is a workaround that ensures the settings are upgraded when the module is initialized.
            if (Settings.Default.UpgradeRequired)
            {
                // Copies stored values from the previous settings; clearing the flag and saving at
                // once means later starts skip the upgrade.
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            var resources = containerProvider.Resolve<IResourceService>();
            // Merged before the lookups below, which fetch the editor collections by key from the
            // loaded resources.
            resources.AddResource("/Resources/ImplicitTemplates.xaml");

            // Register property editors
            var propertiesService = containerProvider.Resolve<IPropertiesService>();
            var propertyEditors = resources.FindResource<PropertyEditorCollection>("CustomPropertyEditors");
            propertiesService.RegisterPropertyEditors(propertyEditors);

            // Register property category editors
            var categoryEditors = resources.FindResource<CategoryEditorCollection>("CustomCategoryEditors");
            propertiesService.RegisterPropertyCategories(categoryEditors);

            // Register track templates
            var timelineService = containerProvider.Resolve<ITimelineService>();
            // From here on, each track the timeline creates passes through CreateTrack, which can
            // supply its view model.
            timelineService.OnCreateTrack += CreateTrack;
            var trackTemplates = timelineService.TrackTemplates;

            // CreateTrackDialog must equal a name passed to RegisterDialog in RegisterTypes, or
            // the dialog for this template cannot be resolved.
            trackTemplates.Add(new TrackTemplate
            {
                Name = "Fixed Frequency Track",
                Description = "Data without timestamps. You can adjust frequency and offset later.\nSupported files extensions: .wav .csv .npy.",
                DefaultTrackName = "data",
                DisplayPath = "/Data Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png"),
                CreateTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewFixedFrequencyTrackDialog",
            });

            trackTemplates.Add(new TrackTemplate
            {
                Name = "Time Coded Track",
                Description = "Data where each sample frame is coded with a start time. The first column is the start time in seconds.\nSupported files extensions: .csv .data .npy",
                DefaultTrackName = "data",
                DisplayPath = "/Data Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png"),
                CreateTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginTrackDialog",
            });

            trackTemplates.Add(new TrackTemplate
            {
                Name = "Time and Duration Coded Track",
                Description = "Data where each sample frame is coded with a start time and a duration.\nThe first column is the start time in seconds, the second column is the duration in seconds.\nSupported files extensions: .csv .data .npy",
                DefaultTrackName = "data",
                DisplayPath = "/Data Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png"),
                CreateTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginDurationTrackDialog"
            });

            // Save settings changes automatically
            Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Sets e.ViewModel from the repository type. Time-coded is tested first, so a repository
        /// implementing both interfaces gets a TimeCodedTrackViewModel. A repository matching
        /// neither case leaves e.ViewModel untouched.
        /// </summary>
        private void CreateTrack(object sender, CreateTrackEventArgs e)
        {
            // Taken from a static accessor, because the handler has no container at hand.
            var propertiesService = Modules.PropertiesTool.Api.Services.PropertiesService;

            switch (e.TrackRepository)
            {
                case ITimeCodedDataTrackRepository repo:
                    e.ViewModel = new TimeCodedTrackViewModel(e.Timeline, repo, propertiesService);
                    break;

                case IFrequencyDataTrackRepository repo:
                    e.ViewModel = new FrequencyTrackViewModel(e.Timeline, repo, propertiesService);
                    break;
            }
        }

        /// <summary>
        /// Prism calls this before OnInitialized, so the dialogs are registered by the time a
        /// template asks for one. The keys must match the templates' CreateTrackDialog strings;
        /// OffsetToolDialog is registered without a template.
        /// </summary>
        public void RegisterTypes(IContainerRegistry container)
        {
            container.RegisterDialog<NewFixedFrequencyTrackDialog, NewFixedFrequencyTrackDialogViewModel>("MiveLia/Modules/DataTrack/Dialogs/NewFixedFrequencyTrackDialog");
            container.RegisterDialog<NewTimestampBeginTrackDialog, NewTimestampBeginTrackDialogViewModel>("MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginTrackDialog");
            container.RegisterDialog<NewTimestampBeginDurationTrackDialog, NewTimestampBeginDurationTrackDialogViewModel>("MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginDurationTrackDialog");
            container.RegisterDialog<OffsetToolDialog, OffsetToolDialogViewModel>("MiveLia/Modules/DataTrack/Dialogs/OffsetToolDialog");
        }
    }
}
