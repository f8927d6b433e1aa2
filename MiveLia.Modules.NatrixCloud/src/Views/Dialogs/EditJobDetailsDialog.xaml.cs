using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the EditJobDetailsViewModel dialog.
/// </summary>
internal partial class EditJobDetailsDialog : UserControl
{
    public EditJobDetailsDialog()
    {
        InitializeComponent();
    }
}
