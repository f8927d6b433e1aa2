/*
 * Prism module that plugs the timeline feature into the shell. Prism calls RegisterTypes first,
 * which registers the shared timeline service, the timeline view model and two dialogs.
 * OnInitialized then migrates user settings, merges the module's implicit templates and registers
 * the preferences page. It also registers the session editor, binds the .imsession extension to
 * it, and adds a file template. That template's Create delegate writes an empty timeline to the
 * chosen path and asks the solution explorer to open it, which sends the file to the editor
 * registered here.
 */
using System;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.Timeline.Constants;
using MiveLia.Modules.Timeline.Services;
using MiveLia.Modules.Timeline.ViewModels;
using MiveLia.Modules.Timeline.ViewModels.Dialogs;
using MiveLia.Modules.Timeline.Views.Dialogs;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.Properties;
using MiveLia.Modules.Timeline.ViewModels.Documents;
using MiveLia.Modules.Timeline.ViewModels.Preferences;
using MiveLia.Modules.Timeline.Views.Preferences;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.Timeline
{
    [Module(ModuleName = "TimelineModule")]
    public class TimelineModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // This is the usual application-settings migration. UpgradeRequired is true in a fresh
            // settings version, so Upgrade copies the previous version's values once. Saving the
            // flag as false stops that copy from running again.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            var resourceService = containerProvider.Resolve<IResourceService>();
            // The module's implicit templates are merged into shared resources before the editor
            // and file association are registered below.
            resourceService.AddResource("/Resources/ImplicitTemplates.xaml");

            var preferencesService = containerProvider.Resolve<IPreferencesService>();
            preferencesService.Register<TimelinePreferencesView, TimelinePreferencesViewModel>();

            var solutionExplorerService = containerProvider.Resolve<ISolutionExplorerService>();
            // The returned configuration is needed by SetFileAssociation below. It pairs the
            // editor id from TimelineConstants with ImsessionDocumentViewModel as the document
            // type.
            var editorConfiguration = solutionExplorerService.RegisterEditor(
                TimelineConstants.ImsessionEditorId, "Track Viewer",
                typeof(ImsessionDocumentViewModel));

            solutionExplorerService.SetFileAssociation(".imsession", "Time Series Session",
                Images.FromResource("IconsVS/DebugTemplate.png"), editorConfiguration);

            var templateBrowser = containerProvider.Resolve<ITemplateBrowserService>();
            templateBrowser.FileTemplates.Add(new FileTemplate
            {
                DisplayPath = "/Generic",
                Name = "Session File",
                Description = "Create an empty session file",
                DefaultFileName = "Timeline.imsession",
                Icon = Images.FromResource("IconsVS/DebugTemplate.png"),
                Create = CreateEmptySessionFile
            });

            // This is called last, after any upgrade and save above. It passes a one-second
            // TimeSpan to AutoSaveChanges.
            Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// The timeline service is shared by every track module; the dialogs are opened by key.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // As a singleton, every resolve returns the same TimelineService instance.
            containerRegistry.RegisterSingleton<ITimelineService, TimelineService>();
            // This is a plain Register, so each resolve of ITimelineViewModel gives a new
            // TimelineViewModel.
            containerRegistry.Register<ITimelineViewModel, TimelineViewModel>();
            containerRegistry.RegisterDialog<NewTrackBrowserDialog, NewTrackBrowserDialogViewModel>(DialogNames.NewTrackBrowserDialog);
            containerRegistry.RegisterDialog<SaveInMemoryTimelineDialog, SaveInMemoryTimelineViewModel>(DialogNames.SaveInMemoryTimelineDialog);
        }

        /// <summary>
        /// This is the Create callback of the Session File template. It has no container parameter,
        /// so it reaches the solution explorer through ContainerLocator. The empty TimelineEntity
        /// is written first, so the file already holds content when OpenFile hands it to the
        /// editor.
        /// </summary>
        private void CreateEmptySessionFile(string path)
        {
            var context = new SessionFileContext(path);
            var timeline = new TimelineEntity();
            context.UpdateTimeline(timeline);

            // open the session file in the editor
            ContainerLocator.Container.Resolve<ISolutionExplorerService>().OpenFile(path);
        }
    }
}
