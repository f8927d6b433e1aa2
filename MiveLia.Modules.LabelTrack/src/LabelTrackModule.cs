/*
 * Registers the label track with the host at startup. Prism calls RegisterTypes to map each dialog
 * view to its view model under a path key. OnInitialized then migrates user settings, loads the
 * module's XAML resources and property category editors, hooks track creation and adds two track
 * templates to the timeline. The templates' CreateTrackDialog strings name dialogs by the same
 * keys that RegisterTypes registers, so the two must stay in step. CreateTrack is what gives label
 * repositories an editable view model when the timeline builds a track.
 */
using System;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using MiveLia.Modules.LabelTrack.Properties;
using MiveLia.Modules.LabelTrack.ViewModels;
using MiveLia.Modules.LabelTrack.ViewModels.Dialogs;
using MiveLia.Modules.LabelTrack.Views;
using MiveLia.Modules.LabelTrack.Views.Dialogs;
using MiveLia.Modules.PropertiesTool.Api;
using static MiveLia.Modules.PropertiesTool.Api.Services;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.LabelTrack
{
    /// <summary>
    /// Loaded only after the module named TimelineModule, whose ITimelineService this module
    /// resolves and extends.
    /// </summary>
    [Module(ModuleName = "LabelTrackModule")]
    [ModuleDependency("TimelineModule")]
    public class LabelTrackModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Migration of settings
            if (Settings.Default.UpgradeRequired)
            {
                // Upgrade copies user setting values from the previous application version;
                // clearing the flag and saving it makes this migration run once rather than on
                // every start.
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
            
            // Add resources
            var resourceService = containerProvider.Resolve<IResourceService>();
            resourceService.AddResource("/Resources/ImplicitTemplates.xaml");
            
            // Add our property editors
            var propertiesService = containerProvider.Resolve<IPropertiesService>();
            // ImplicitTemplates.xaml is added above before this key lookup, so resources it brings
            // in can be found here.
            var propertyEditorCollection = resourceService.FindResource<CategoryEditorCollection>("CustomCategoryEditors");
            propertiesService.RegisterPropertyCategories(propertyEditorCollection);
            
            // Register to the timeline interface
            var timelineService = containerProvider.Resolve<ITimelineService>();
            // When the timeline raises this while building a track, the handler sets a view model
            // only if the repository is a label repository.
            timelineService.OnCreateTrack += CreateTrack;
            
            // Add a template for our track
            timelineService.TrackTemplates.Add(new TrackTemplate
            {
                Name = "Label Track",
                Description = "Label track. Label files are structured CSV files.\nSupported files extensions: .label",
                DefaultTrackName = "label",
                DisplayPath = "/Label Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png", "MiveLia.Wpf"),
                CreateTrackDialog = "MiveLia/Modules/LabelTrack/Dialogs/NewLabelTrackDialog"
            });

            timelineService.TrackTemplates.Add(new TrackTemplate
            {
                Name = "Label Track From Predictions",
                Description = "A label track generated from a prediction track.",
                DefaultTrackName = "{PredictionTrackName}_label",
                DisplayPath = "/Label Tracks",
                Icon = Images.FromResource("IconsExtra/Track_64x.png", "MiveLia.Wpf"),
                CreateTrackDialog = "MiveLia/Modules/LabelTrack/Dialogs/NewPredictionsLabelTrackDialog"
            });
            
            Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Repositories of any other kind leave e.ViewModel untouched, so another subscriber can
        /// still supply one.
        /// </summary>
        private void CreateTrack(object sender, CreateTrackEventArgs e)
        {
            // Create a label track view model for label repositories
            if (e.TrackRepository is ILabelTrackRepository labelRepo)
                e.ViewModel = new EditableLabelTrackViewModel(e.Timeline, labelRepo, 
                    PropertiesService);
        }

        /// <summary>
        /// Each string is the dialog's lookup key; the templates above and other callers open
        /// dialogs by these exact names.
        /// </summary>
        public void RegisterTypes(IContainerRegistry container)
        {
            // Register dialogs
            container.RegisterDialog<LabelPropertiesDialog, LabelPropertiesDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/LabelPropertiesDialog");
            container.RegisterDialog<CloneTrackDialog, CloneTrackDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/CloneTrackDialog");
            container.RegisterDialog<NewLabelDialog, NewLabelDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/NewLabelDialog");
            container.RegisterDialog<NewLabelTrackDialog, NewLabelTrackDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/NewLabelTrackDialog");
            container.RegisterDialog<NewPredictionsLabelTrackDialog, NewPredictionsLabelTrackDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/NewPredictionsLabelTrackDialog");
            container.RegisterDialog<OffsetToolDialog, OffsetToolDialogViewModel>("MiveLia/Modules/LabelTrack/Dialogs/OffsetToolDialog");
        }
    }
}
