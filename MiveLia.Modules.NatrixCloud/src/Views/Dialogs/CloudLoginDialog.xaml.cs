using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the CloudLoginViewModel dialog.
/// </summary>
internal partial class CloudLoginDialog : UserControl
{
    public CloudLoginDialog()
    {
        InitializeComponent();
    }
}
