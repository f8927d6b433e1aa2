/*
 * Prism module for the properties tool. RegisterTypes runs before OnInitialized in Prism's module
 * lifecycle, so the properties service is already registered when initialization resolves
 * services. OnInitialized brings the stored user settings forward, loads the implicit templates
 * resource, opens the properties browser tool, and then turns on automatic saving of setting
 * changes.
 */
using System;
using MiveLia.Modules.PropertiesTool.Api;
using static MiveLia.Modules.PropertiesTool.Api.Services;
using MiveLia.Modules.PropertiesTool.Properties;
using MiveLia.Modules.PropertiesTool.Services;
using MiveLia.Modules.PropertiesTool.ViewModels;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;
using Settings = MiveLia.Modules.PropertiesTool.Properties.Settings;

namespace MiveLia.Modules.PropertiesTool
{
    [Module(ModuleName = nameof(PropertiesToolModule))]
    public class PropertiesToolModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Clearing and saving the flag straight after Settings.Upgrade makes the upgrade run
            // only on the first start that finds the flag set.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");
            containerProvider.Resolve<IDocumentService>().GetOrCreateTool<PropertiesBrowserViewModel>();

            // Called last, so the settings writes above have already finished before the
            // one-second auto-save interval starts.
            SettingsExtensions.AutoSaveChanges(Settings.Default, TimeSpan.FromSeconds(1));
        }

        public void RegisterTypes(IContainerRegistry container)
        {
            container.RegisterSingleton<IPropertiesService, PropertiesService>();
        }
    }
}
