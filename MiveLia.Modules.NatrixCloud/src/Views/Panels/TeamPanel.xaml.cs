/*
 * Code-behind that loads the team panel's XAML; its selection-changed handler takes no action.
 */
#nullable enable
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using System.Windows.Controls;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class TeamPanel : UserControl
{
    public TeamPanel()
    {
        InitializeComponent();
    }

    void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
