using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the DownloadProjectViewModel dialog.
/// </summary>
internal partial class DownloadProjectDialog : UserControl
{
    public DownloadProjectDialog()
    {
        InitializeComponent();
    }
}
