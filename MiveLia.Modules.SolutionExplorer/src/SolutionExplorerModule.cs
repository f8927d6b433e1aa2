/*
 * Wires the solution explorer into the Prism shell. Prism calls RegisterTypes first, which
 * registers one shared explorer service and two dialogs under path-like names. OnInitialized then
 * uses the shell services to migrate user settings, load the implicit templates and create the
 * explorer tool window. It also adds two preference panels and the File menu, may reopen the last
 * workspace, and binds the open-file and open-workspace shortcuts on the main window. The settings
 * are read only after the upgrade step, so migrated values take effect on the same start.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.SolutionExplorer.Api;
using static MiveLia.Modules.SolutionExplorer.Api.Services;
using MiveLia.Modules.SolutionExplorer.Properties;
using MiveLia.Modules.SolutionExplorer.Services;
using MiveLia.Modules.SolutionExplorer.ViewModels.Dialogs;
using MiveLia.Modules.SolutionExplorer.Views.Dialogs;
using MiveLia.Modules.SolutionExplorer.ViewModels.Preferences;
using MiveLia.Modules.SolutionExplorer.ViewModels.ToolWindows;
using MiveLia.Modules.SolutionExplorer.Views;
using MiveLia.Modules.SolutionExplorer.Views.Preferences;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.SolutionExplorer;

[Module(ModuleName = "SolutionExplorerModule")]
[ModuleDependency("TemplateBrowserModule")]
public class SolutionExplorerModule : IModule
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // A singleton, so the tool window, the dialogs and the preference panels all share one
        // service and its state; the file associations panel casts this instance to
        // SolutionExplorerService.
        containerRegistry.RegisterSingleton<ISolutionExplorerService, SolutionExplorerService>();
        // These dialog names are the keys that dialog requests must pass; the new-association name
        // matches the string that the file associations panel shows.
        containerRegistry.RegisterDialog<OpenWithDialog, OpenWithDialogViewModel>("MiveLia/Modules/SolutionExplorer/Dialogs/OpenWithDialog");
        containerRegistry.RegisterDialog<NewFileAssociationDialog, NewFileAssociationDialogViewModel>("MiveLia/Modules/SolutionExplorer/Dialogs/NewFileAssociationDialog");
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // After a version change, Upgrade copies the values from the previous settings store so
        // user choices are kept; clearing the flag and saving stops the copy from running again on
        // the next start.
        if (Settings.Default.UpgradeRequired)
        {
            Settings.Default.Upgrade();
            Settings.Default.UpgradeRequired = false;
            Settings.Default.Save();
        }

        var resourceService = containerProvider.Resolve<IResourceService>();
        resourceService.AddResource("/ImplicitTemplates.xaml");

        var documentService = containerProvider.Resolve<IDocumentService>();
        documentService.GetOrCreateTool<SolutionExplorerToolViewModel>();

        var preferencesService = containerProvider.Resolve<IPreferencesService>();
        preferencesService.Register<FileAssociationsPreferencesView, FileAssociationsPreferencesViewModel>();
        preferencesService.Register<SolutionExplorerPreferencesView, SolutionExplorerPreferencesViewModel>();

        // The File menu joins the shell's main menu.
        containerProvider.Resolve<MenuManager>().Items.Add(containerProvider.Resolve<FileMenu>());

        var explorerService = containerProvider.Resolve<ISolutionExplorerService>();

        if (Settings.Default.OpenLastWorkspaceOnStartup)
        {
            explorerService.OpenLastWorkspace();
        }
        // The main window must already exist here; bindings on it respond wherever focus sits in
        // that window, with Ctrl+O for files and Ctrl+Shift+O for workspaces.
        var inputBindings = Application.Current.MainWindow.InputBindings;
        inputBindings.Add(new KeyBinding(explorerService.ShowOpenFileDialogCommand, Key.O, ModifierKeys.Control));
        inputBindings.Add(new KeyBinding(explorerService.ShowOpenWorkspaceDialogCommand, Key.O, ModifierKeys.Control | ModifierKeys.Shift));

        Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1.0));
    }
}
