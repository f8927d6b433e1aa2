using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the CreateTeamViewModel dialog.
/// </summary>
internal partial class CreateTeamDialog : UserControl
{
    public CreateTeamDialog()
    {
        InitializeComponent();
    }
}
