/*
 * Holds the shared preference flags as bindable properties and a list of panel factories. Register
 * only stores how to build a panel; CreatePanels builds every registered panel in registration
 * order. ShowPreferencesDialogCommand opens the dialog named by PreferencesDialog and passes the
 * command parameter as its Key.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Shell.Services;

/// <summary>
/// Shared preference flags and the panels of the preferences dialog.
/// </summary>
internal class PreferencesService : BindableBase, IPreferencesService
{
    public const string PreferencesDialog = "MiveLia/Shell/Dialogs/PreferencesDialog";

    private readonly IContainerProvider _container;
    /// <summary>
    /// One factory per Register call, kept in registration order; registering the same pair twice
    /// adds two panels.
    /// </summary>
    private readonly List<Func<Control>> _panels = new();
    private bool _experimentalFeaturesEnabled;
    /// <summary>
    /// On by default, unlike the other two flags.
    /// </summary>
    private bool _forceActivateToolWindows = true;
    private bool _legacyDeviceNodeServiceEnabled;

    public bool ExperimentalFeaturesEnabled
    {
        get => _experimentalFeaturesEnabled;
        set => SetProperty(ref _experimentalFeaturesEnabled, value);
    }

    public bool ForceActivateToolWindows
    {
        get => _forceActivateToolWindows;
        set => SetProperty(ref _forceActivateToolWindows, value);
    }

    public bool LegacyDeviceNodeServiceEnabled
    {
        get => _legacyDeviceNodeServiceEnabled;
        set => SetProperty(ref _legacyDeviceNodeServiceEnabled, value);
    }

    public ICommand ShowPreferencesDialogCommand { get; }

    public PreferencesService(IContainerProvider container, IDialogService dialogService)
    {
        _container = container;
        // A parameter that is not a string reaches the dialog as a null Key.
        ShowPreferencesDialogCommand = new DelegateCommand<object>(key =>
            dialogService.ShowDialog(PreferencesDialog, new DialogParameters { { "Key", key as string } }, null));
    }

    public void Register<TView, TViewModel>() where TView : Control where TViewModel : IPreferencesPanel
    {
        // Nothing is resolved here; each CreatePanels call runs this factory again, resolving the
        // view first and then its view model.
        _panels.Add(() =>
        {
            var view = _container.Resolve<TView>();
            view.DataContext = _container.Resolve<TViewModel>();
            return view;
        });
    }

    /// <summary>
    /// Creates the registered panels' views, each with its view model as data context.
    /// </summary>
    public IEnumerable<Control> CreatePanels() => _panels.Select(create => create()).ToList();
}
