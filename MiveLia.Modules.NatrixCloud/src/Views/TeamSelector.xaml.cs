/*
 * Code-behind for the team selector control; it only loads its XAML-defined content.
 */
#nullable enable
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views;

internal partial class TeamSelector : UserControl
{
    public TeamSelector()
    {
        InitializeComponent();
    }
}
