/*
 * Starts the studio through Prism. The command line is kept at startup, and RegisterTypes puts the
 * shell services, the main menu and two named dialogs into the container as singletons. The module
 * catalog is filled in a fixed order, and MainWindow is resolved as the shell. Once Prism has
 * initialised, the app asks for tracking consent and passes any arguments, joined into one string,
 * to the handlers of ProcessService's event.
 */
using System.Windows;
using Brirotra.Logger;
using MiveLia.Modules.Analytics;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.BackgroundTasks;
using MiveLia.Modules.ExternalTools;
using MiveLia.Modules.NatrixCloud;
using MiveLia.Modules.PropertiesTool;
using MiveLia.Modules.SolutionExplorer;
using MiveLia.Modules.SyntaxEditor;
using MiveLia.Modules.TemplateBrowser;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;
using MiveLia.Shell.Services;
using MiveLia.Shell.ViewModels;
using MiveLia.Shell.Views;
using MiveLia.Wpf.Constants;
using MiveLia.Wpf.Dialogs;
using Prism;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Shell;

/// <summary>
/// The studio: registers the shell services, shows the main window and loads the modules.
/// </summary>
public partial class App : PrismApplication
{
    /// <summary>
    /// Empty until OnStartup runs, so OnInitialized sees zero arguments when none were given.
    /// </summary>
    private string[] _args = Array.Empty<string>();

    protected override void OnStartup(StartupEventArgs e)
    {
        // Stored before base.OnStartup, because Prism runs its whole initialisation, OnInitialized
        // included, inside that call.
        _args = e.Args;
        base.OnStartup(e);
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<IDocumentService, DocumentService>();
        containerRegistry.RegisterSingleton<IPreferencesService, PreferencesService>();
        containerRegistry.RegisterSingleton<IResourceService, ResourceService>();
        containerRegistry.RegisterSingleton<ISystemDialogService, SystemDialogService>();
        containerRegistry.RegisterSingleton<IOutputWindowService, OutputWindowService>();
        // A singleton, so the instance put into AppLog below is the same one OutputWindowService
        // subscribes to for warnings and errors.
        containerRegistry.RegisterSingleton<ILoggerService, LoggerService>();
        containerRegistry.RegisterSingleton<IProcessService, ProcessService>();
        // The main menu, to which the modules add their menus.
        containerRegistry.RegisterSingleton<MenuManager>();

        containerRegistry.RegisterDialog<MessageBoxDialog, MessageBoxDialogViewModel>(DialogNames.MessageBoxDialog);
        // The preferences dialog is registered under PreferencesService's constant, which is the
        // name its ShowPreferencesDialogCommand opens.
        containerRegistry.RegisterDialog<PreferencesDialog, PreferencesDialogViewModel>(PreferencesService.PreferencesDialog);

        // Messages written through AppLog reach the logger service and the output pane.
        AppLog.Instance = (ILogger)ContainerLocator.Container.Resolve<ILoggerService>();
    }

    /// <summary>
    /// Modules are listed so that each comes after the modules whose services it resolves while it
    /// initialises.
    /// </summary>
    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
        moduleCatalog.AddModule<BackgroundTasksModule>();
        moduleCatalog.AddModule<PropertiesToolModule>();
        moduleCatalog.AddModule<TemplateBrowserModule>();
        moduleCatalog.AddModule<SolutionExplorerModule>();
        moduleCatalog.AddModule<ExternalToolsModule>();
        moduleCatalog.AddModule<SyntaxEditorModule>();
        moduleCatalog.AddModule<MiveLia.Modules.Timeline.TimelineModule>();
        moduleCatalog.AddModule<MiveLia.Modules.VideoTrack.VideoTrackModule>();
        moduleCatalog.AddModule<MiveLia.Modules.DataTrack.DataTrackModule>();
        moduleCatalog.AddModule<MiveLia.Modules.LabelTrack.LabelTrackModule>();
        moduleCatalog.AddModule<MiveLia.Modules.BoundingBoxTrack.BoundingBoxTrackModule>();
        moduleCatalog.AddModule<MiveLia.Modules.LiveVideoTrack.LiveVideoTrackModule>();
        moduleCatalog.AddModule<MiveLia.Modules.ImageSession.ImageSessionModule>();
        moduleCatalog.AddModule<MiveLia.Modules.ViperProject.ViperProjectModule>();
        moduleCatalog.AddModule<MiveLia.Modules.ConfusionMatrix.ConfusionMatrixModule>();
        moduleCatalog.AddModule<MiveLia.Modules.NatrixProject.NatrixProjectModule>();
        moduleCatalog.AddModule<MiveLia.Modules.NatrixEdge.NatrixEdgeModule>();
        moduleCatalog.AddModule<CloudModule>();
        moduleCatalog.AddModule<AnalyticsModule>();
        moduleCatalog.AddModule<MiveLia.Modules.DataConversion.DataConversionModule>();
        moduleCatalog.AddModule<MiveLia.Modules.DataImport.DataImportModule>();
    }

    /// <summary>
    /// Resolving MainWindow through the container lets its constructor take the singletons
    /// registered above.
    /// </summary>
    protected override Window CreateShell() => Container.Resolve<MainWindow>();

    protected override void OnInitialized()
    {
        // Prism's base OnInitialized shows the main window, so the consent dialog and argument
        // handling below run with the shell already visible and the modules already initialised.
        // The arguments are joined with single spaces, so the arguments --workspace and proj reach
        // ProcessArguments handlers as "--workspace proj". The cast reaches RaiseProcessArguments
        // on the concrete ProcessService registered above, and it fails if another implementation
        // is registered.
        base.OnInitialized();

        // Asks for telemetry consent on the first start.
        Container.Resolve<ITrackingConsentService>().ShowTrackingConsentDialogIfNeeded();

        // Command line arguments (a file, or "--workspace <path>") go to the modules that open them.
        if (_args.Length > 0)
            ((ProcessService)Container.Resolve<IProcessService>()).RaiseProcessArguments(string.Join(" ", _args));
    }
}
