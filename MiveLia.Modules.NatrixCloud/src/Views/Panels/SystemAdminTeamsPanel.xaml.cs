/*
 * Code-behind for the admin teams list. A button click walks up from the clicked element to the
 * enclosing TabControl, stores the button's team as the portal view model's selected team, then
 * switches to the first tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class SystemAdminTeamsPanel : UserControl
{
    public SystemAdminTeamsPanel()
    {
        InitializeComponent();
    }

    private void SelectJobTab_OnClick(object sender, RoutedEventArgs e)
    {
        var origSource= e.OriginalSource as DependencyObject;
        var team = ((Button)sender).CommandParameter as TeamViewModel;

        // The walk stops at the first TabControl, at a null parent, or at an element that is not a
        // Visual; if no TabControl is reached, the click changes nothing.
        while (origSource is not null && origSource is not TabControl && origSource is Visual)
        {
            origSource = VisualTreeHelper.GetParent(origSource);
        }

        if (origSource is TabControl tabControl)
        {
            // Set the selected team in document viewmodel first
            var vm = (CloudPortalDocumentViewModel)DataContext;
            vm.SelectedTeam = team;
            
            
            // Select the first tab
            tabControl.SelectedIndex = 0;
        }
    }
}
