/*
 * Drives the preferences dialog. Each time it opens, it asks the preferences service for a new set
 * of panel views and keys them by their data context. It then selects the panel whose Key matches
 * the Key parameter, or the first panel if none matches. SelectedView looks the selected panel up
 * in that dictionary, and closing the dialog clears the selection so the next opening starts
 * fresh.
 */
using System.Windows.Controls;
using MiveLia.Shell.Api.Services;
using MiveLia.Shell.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Shell.ViewModels;

/// <summary>
/// The preferences dialog: one page per registered panel; the "Key" parameter selects a panel.
/// </summary>
internal class PreferencesDialogViewModel : BindableBase, IDialogAware
{
    private readonly PreferencesService _preferencesService;
    private Dictionary<IPreferencesPanel, Control> _views = new();
    private IPreferencesPanel _selectedPanel;

    public string Title => "Preferences";

    public IEnumerable<IPreferencesPanel> Panels => _views.Keys;

    public IPreferencesPanel SelectedPanel
    {
        get => _selectedPanel;
        set => SetProperty(ref _selectedPanel, value, () => RaisePropertyChanged(nameof(SelectedView)));
    }

    /// <summary>
    /// The view of the selected panel.
    /// </summary>
    public Control SelectedView => _selectedPanel == null ? null : _views[_selectedPanel];

    public DelegateCommand CloseCommand { get; }

    public DialogCloseListener RequestClose { get; }

    public PreferencesDialogViewModel(IPreferencesService preferencesService)
    {
        // The cast throws InvalidCastException if the injected service is not a
        // PreferencesService.
        _preferencesService = (PreferencesService)preferencesService;
        CloseCommand = new DelegateCommand(() => RequestClose.Invoke(ButtonResult.OK));
    }

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
        SelectedPanel = null;
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // Each view's DataContext must be an IPreferencesPanel or the cast throws, and two views
        // with the same data context make ToDictionary throw.
        _views = _preferencesService.CreatePanels().ToDictionary(view => (IPreferencesPanel)view.DataContext);
        RaisePropertyChanged(nameof(Panels));
        parameters.TryGetValue("Key", out string key);
        SelectedPanel = Panels.FirstOrDefault(x => x.Key == key) ?? Panels.FirstOrDefault();
    }
}
