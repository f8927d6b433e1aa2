using System.Windows.Controls;

namespace MiveLia.Modules.VideoTrack.Views.Dialogs;

/// <summary>
/// Interaction logic for NewVideoTrackDialog.xaml
/// </summary>
internal partial class NewVideoTrackDialog : UserControl
{
    /// <summary>
    /// Only loads the XAML; this code-behind holds no logic.
    /// </summary>
    public NewVideoTrackDialog()
    {
        InitializeComponent();
    }
}
