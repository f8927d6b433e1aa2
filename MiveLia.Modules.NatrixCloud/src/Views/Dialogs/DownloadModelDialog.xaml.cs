using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the DownloadModelViewModel dialog.
/// </summary>
internal partial class DownloadModelDialog : UserControl
{
    public DownloadModelDialog()
    {
        InitializeComponent();
    }
}
