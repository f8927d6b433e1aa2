using System.Windows.Controls;

namespace MiveLia.Shell.Views;

/// <summary>
/// View of the preferences dialog.
/// </summary>
internal partial class PreferencesDialog : UserControl
{
    public PreferencesDialog()
    {
        InitializeComponent();
    }
}
