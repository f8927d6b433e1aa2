/*
 * Menu control that CloudModule adds to the shell menu; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MiveLia.Modules.NatrixCloud.Api;

namespace MiveLia.Modules.NatrixCloud.Views.Menus;

internal partial class CloudMenu : UserControl
{
    public CloudMenu()
    {
        InitializeComponent();
    }
}
