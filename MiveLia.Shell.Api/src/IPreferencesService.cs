using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.Shell.Api.Services;

/// <summary>
/// The shell's preferences: shared flags and the panels shown in the preferences dialog.
/// </summary>
public interface IPreferencesService : INotifyPropertyChanged
{
    bool ExperimentalFeaturesEnabled { get; set; }

    /// <summary>
    /// Whether tool windows come to the front when their content is updated.
    /// </summary>
    bool ForceActivateToolWindows { get; set; }

    bool LegacyDeviceNodeServiceEnabled { get; set; }

    /// <summary>
    /// Opens the preferences dialog; a panel key as parameter selects that panel.
    /// </summary>
    ICommand ShowPreferencesDialogCommand { get; }

    /// <summary>
    /// Adds a panel to the preferences dialog: the view is shown with the view model, which must be
    /// an <see cref="IPreferencesPanel"/>, as its data context.
    /// </summary>
    void Register<TView, TViewModel>() where TView : Control where TViewModel : IPreferencesPanel;
}
