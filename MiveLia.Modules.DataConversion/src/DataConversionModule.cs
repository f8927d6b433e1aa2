using System;
using MiveLia.Modules.DataConversion.Properties;
using MiveLia.Modules.DataConversion.Services;
using MiveLia.Modules.DataConversion.Views.Dialogs;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;
using MiveLia.Modules.DataConversion.Views;

namespace MiveLia.Modules.DataConversion;

/// <summary>
/// Implements the data conversion module.
/// </summary>
[Module(ModuleName = "DataConversionModule")]
public partial class DataConversionModule : IModule
{
    /// <summary>
    /// Perform initial setup when the module has been initialized.
    /// </summary>
    /// <param name="containerProvider">The container provider.</param>
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Workaround target framework update taking effect but not
        // updating state in user.config.
        if (Settings.Default.UpgradeRequired)
        {
            // Upgrade copies settings from the previous user.config; the flag is cleared and saved
            // so this runs only once.
            Settings.Default.Upgrade();
            Settings.Default.UpgradeRequired = false;
            Settings.Default.Save();
        }

        var resources = containerProvider.Resolve<IResourceService>();
        // Registers the implicit templates for this module's views when the module initializes.
        resources.AddResource($"/Resources/ImplicitTemplates.xaml");

        // Eagerly initialize ToolsMenu and add it to the shell's main menu.
        containerProvider.Resolve<MenuManager>().Items.Add(containerProvider.Resolve<ToolsMenu>());

        // Any settings changed afterwards are saved automatically after a one-second interval.
        Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
    }
}
