/*
 * Prism module that, once initialized, migrates saved user settings, adds its XAML templates,
 * loads the cloud configuration and starts a login. It then plugs its preferences page, its menu
 * and a Ctrl+Shift+C shortcut into the shell.
 */
using Prism.Ioc;
using Prism.Modularity;
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Settings;
using MiveLia.Modules.NatrixCloud.Views.Menus;
using MiveLia.Modules.NatrixCloud.Views.Settings;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.NatrixCloud;

[Module(ModuleName = nameof(CloudModule))]
public partial class CloudModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            // The flag is cleared and saved right after Upgrade so the settings migration runs
            // once rather than on every start.
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }

        containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");

        var cloudService = containerProvider.Resolve<ICloudService>();

        cloudService.LoadConfiguration();
        // The value returned by Login is discarded, so the remaining registrations do not wait for
        // the login to finish.
        _ = cloudService.Login();
        
        containerProvider.Resolve<IPreferencesService>().Register<CloudPreferencesView, CloudPreferencesViewModel>();
        // The menu joins the shell's main menu.
        containerProvider.Resolve<MenuManager>().Items.Add(containerProvider.Resolve<CloudMenu>());

        // The binding sits on the main window, so Ctrl+Shift+C runs ShowPortalCommand wherever
        // focus is inside that window.
        Application.Current.MainWindow.InputBindings
                   .Add(new KeyBinding(cloudService.ShowPortalCommand, Key.C, ModifierKeys.Control | ModifierKeys.Shift));
    }
}
