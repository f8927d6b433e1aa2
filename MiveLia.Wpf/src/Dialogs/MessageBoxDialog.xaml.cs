using System.Windows.Controls;

namespace MiveLia.Wpf.Dialogs;

/// <summary>
/// View of <see cref="MessageBoxDialogViewModel"/>.
/// </summary>
public partial class MessageBoxDialog : UserControl
{
    public MessageBoxDialog()
    {
        InitializeComponent();
    }
}
