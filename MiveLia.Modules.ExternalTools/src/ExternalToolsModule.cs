using System;
using Prism.Ioc;
using Prism.Modularity;
using MiveLia.Shell.Api.Services;
using MiveLia.Modules.ExternalTools.Views.Preferences;
using MiveLia.Modules.ExternalTools.ViewModels.Preferences;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ExternalTools
{
    /// <summary>
    /// Module to provide execution of external tools within the program.
    /// </summary>
    [Module(ModuleName = "ExternalToolsModule")]
    public partial class ExternalToolsModule : IModule
    {
        /// <summary>
        /// Perform initialization after loading.
        /// </summary>
        /// <param name="containerProvider">The container provider.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Upgrade settings if required after updating
            if (Properties.Settings.Default.UpgradeRequired)
            {
                // Pulls values saved by the previous installed version into the current settings
                // before anything reads them.
                Properties.Settings.Default.Upgrade();
                // Clearing the flag before saving stops the upgrade from running again on every
                // later start.
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            // Access resource service and register global styles
            var resourceService = containerProvider.Resolve<IResourceService>();
            resourceService.AddResource("/Resources/ImplicitTemplates.xaml", null);

            // Access the preferences service
            var preferences = containerProvider.Resolve<IPreferencesService>();
            // Registers the panel so it appears in the preferences window, pairing the view with
            // its view model.
            preferences.Register<ExternalToolsPreferencesView, ExternalToolsPreferencesViewModel>();

            // Resolving the service here makes the container create it while the module starts,
            // even though the result is not used.
            var externalTools = containerProvider.Resolve<IExternalToolsService>();

            // Automatically save settings to disk a while after any
            // modification.
            Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }
    }
}
