using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Dialogs;

/// <summary>
/// View of the StartTrainingViewModel dialog.
/// </summary>
internal partial class StartTrainingDialog : UserControl
{
    public StartTrainingDialog()
    {
        InitializeComponent();
    }
}
