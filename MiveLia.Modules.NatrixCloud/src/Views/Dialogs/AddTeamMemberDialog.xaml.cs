using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the AddTeamMemberViewModel dialog.
/// </summary>
internal partial class AddTeamMemberDialog : UserControl
{
    public AddTeamMemberDialog()
    {
        InitializeComponent();
    }
}
