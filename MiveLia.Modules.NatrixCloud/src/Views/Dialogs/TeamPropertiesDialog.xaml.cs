using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the TeamPropertiesViewModel dialog.
/// </summary>
internal partial class TeamPropertiesDialog : UserControl
{
    public TeamPropertiesDialog()
    {
        InitializeComponent();
    }
}
