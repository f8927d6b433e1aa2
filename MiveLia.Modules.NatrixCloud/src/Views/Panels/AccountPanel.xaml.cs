/*
 * Code-behind for the account panel; it only loads the XAML content.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class AccountPanel : UserControl
{
    public AccountPanel()
    {
        InitializeComponent();
    }
}
