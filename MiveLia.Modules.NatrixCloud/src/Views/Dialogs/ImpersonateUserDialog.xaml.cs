using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the ImpersonateUserViewModel dialog.
/// </summary>
internal partial class ImpersonateUserDialog : UserControl
{
    public ImpersonateUserDialog()
    {
        InitializeComponent();
    }
}
