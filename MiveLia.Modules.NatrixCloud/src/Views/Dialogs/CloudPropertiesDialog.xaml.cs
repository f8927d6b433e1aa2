using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the CloudPropertiesViewModel dialog.
/// </summary>
internal partial class CloudPropertiesDialog : UserControl
{
    public CloudPropertiesDialog()
    {
        InitializeComponent();
    }
}
