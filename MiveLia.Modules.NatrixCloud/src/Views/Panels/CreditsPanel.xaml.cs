/*
 * Code-behind for the credits panel; it only loads the XAML content.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class CreditsPanel : UserControl
{
    public CreditsPanel()
    {
        InitializeComponent();
    }
}
