/*
 * Sets up the data import module once the container is ready. It carries user settings forward
 * when they are flagged for an upgrade, then registers the module's implicit XAML templates with
 * the shell's resource service, and finally calls AutoSaveChanges on the settings with a
 * one-second interval.
 */
using MiveLia.Modules.DataImport.Properties;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Modules.DataImport.Views;
using MiveLia.Modules.DataImport.Views.Dialogs;
using MiveLia.Modules.DataImport.Views.DataImportSteps;
using MiveLia.Shell.Api.Services;
using Prism.Ioc;
using Prism.Modularity;
using MiveLia.Wpf.Utils;
using System;

namespace MiveLia.Modules.DataImport
{
    [Module(ModuleName = "DataImportModule")]
    public partial class DataImportModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                // Clearing the flag and saving it makes the upgrade run only on the first start
                // that needs it. Without the Save, later starts would upgrade again.
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");

            Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }
    }
}
