using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the CreateUserViewModel dialog.
/// </summary>
internal partial class CreateUserDialog : UserControl
{
    public CreateUserDialog()
    {
        InitializeComponent();
    }
}
