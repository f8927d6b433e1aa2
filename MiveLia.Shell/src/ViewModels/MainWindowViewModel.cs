using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Shell.ViewModels;

/// <summary>
/// The main window: documents in the middle, tool windows grouped by their dock side, the output
/// pane, the background task list and the status message.
/// </summary>
internal class MainWindowViewModel : BindableBase
{
    private readonly IContainerExtension _container;

    public IDocumentService DocumentService { get; }

    public IPreferencesService PreferencesService { get; }

    public ICollectionView LeftTools { get; }

    public ICollectionView RightTools { get; }

    public ICollectionView BottomTools { get; }

    /// <summary>
    /// The task service once the background tasks module has registered it; shown in the status
    /// bar through the module's template.
    /// </summary>
    public ITaskService TaskService => _container.IsRegistered(typeof(ITaskService)) ? _container.Resolve<ITaskService>() : null;

    /// <summary>
    /// The menus the modules add (the explorer's File menu, Cloud, Tools ...), shown before the
    /// shell's own menu.
    /// </summary>
    public MenuManager MainMenu { get; }

    public ICommand CloseDocumentCommand { get; }

    public ICommand ExitCommand { get; }

    public MainWindowViewModel(IContainerExtension container, IDocumentService documentService, IPreferencesService preferencesService, MenuManager mainMenu)
    {
        _container = container;
        DocumentService = documentService;
        PreferencesService = preferencesService;
        MainMenu = mainMenu;
        LeftTools = CreateToolView(ToolDockSide.Left, ToolDockSide.Top);
        RightTools = CreateToolView(ToolDockSide.Right);
        BottomTools = CreateToolView(ToolDockSide.Bottom);
        CloseDocumentCommand = new DelegateCommand<IDocument>(document => document.IsOpen = false);
        ExitCommand = new DelegateCommand(() => Application.Current.Shutdown());

        // The output pane is always there.
        documentService.GetOrCreateTool<OutputToolViewModel>();
    }

    /// <summary>
    /// Called once the modules are loaded, so that the status bar picks up the task service.
    /// </summary>
    public void OnModulesLoaded()
    {
        RaisePropertyChanged(nameof(TaskService));
    }

    private ICollectionView CreateToolView(params ToolDockSide[] sides)
    {
        var view = new CollectionViewSource { Source = DocumentService.Tools }.View;
        view.Filter = item => item is ITool tool && sides.Contains(tool.DefaultDockSide);
        return view;
    }
}
