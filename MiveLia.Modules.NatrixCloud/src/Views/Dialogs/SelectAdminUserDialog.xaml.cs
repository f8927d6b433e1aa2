using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the SelectAdminUserViewModel dialog.
/// </summary>
internal partial class SelectAdminUserDialog : UserControl
{
    public SelectAdminUserDialog()
    {
        InitializeComponent();
    }
}
