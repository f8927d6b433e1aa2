/*
 * Prism module that registers the Viper application as a singleton and connects it to the shell.
 * OnInitialized resolves the shell services and adds the Root.xaml resources. It then resolves the
 * application, wraps everything in a ShellAdapter and registers the Viper property editors. On
 * exit, the same singleton is resolved again and disposed.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Drarelix.Viper.NatrixAdapter;
using Drarelix.Viper.NatrixAdapter.Api;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Windows;
using System.Windows.Automation;
using MiveLia.Modules.ViperProject.Properties;

namespace MiveLia.Modules.ViperProject
{
    [Module(ModuleName = "ViperProjectModule")]
    public class ViperProjectModule : IModule
    {
        /// <summary>
        /// Set once in OnInitialized and kept for the module's lifetime.
        /// </summary>
        private ShellAdapter _shellAdapter;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<ViperApplication>();
            // Registered without a lifetime, so each resolution creates a new ViperAdapter.
            containerRegistry.Register<IViperAdapter, ViperAdapter>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var solutionExplorer = containerProvider.Resolve<ISolutionExplorerService>();
            var documentService = containerProvider.Resolve<IDocumentService>();
            var propertiesService = containerProvider.Resolve<IPropertiesService>();
            var resourceService = containerProvider.Resolve<IResourceService>();
            var systemDialogService = containerProvider.Resolve<ISystemDialogService>();
            var outputWindowService = containerProvider.Resolve<IOutputWindowService>();
            var taskService = containerProvider.Resolve<ITaskService>();
            var templateBrowserService = containerProvider.Resolve<ITemplateBrowserService>();
            var preferencesService = containerProvider.Resolve<IPreferencesService>();

            // Added before the ViperPropertyEditors lookup below, which searches resources by key.
            resourceService.AddResource("/Views/Root.xaml");

            var viperApplication = containerProvider.Resolve<ViperApplication>();
            // Disposal is tied to the WPF application's Exit event, so it runs when the whole
            // shell shuts down.
            Application.Current.Exit += OnApplicationExit;

            this._shellAdapter = new ShellAdapter(
                solutionExplorer,
                documentService,
                propertiesService,
                systemDialogService,
                outputWindowService,
                taskService,
                templateBrowserService,
                preferencesService,
                viperApplication);

            PropertyEditorCollection propertyEditors =
                resourceService.FindResource<PropertyEditorCollection>("ViperPropertyEditors");

            propertiesService.RegisterPropertyEditors(propertyEditors);

            ((System.Configuration.ApplicationSettingsBase)Settings.Default).AutoSaveChanges(TimeSpan.FromSeconds(1));
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // RegisterSingleton makes this the same instance given to the ShellAdapter.
            var application = ContainerLocator.Container.Resolve<ViperApplication>();

            application.Dispose();
        }
    }
}
