/*
 * Code-behind for the general solution explorer preference view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Views.Preferences;

/// <summary>
/// Interaction logic for SolutionExplorerPreferencesView.xaml
/// </summary>
public partial class SolutionExplorerPreferencesView : UserControl
{
    public SolutionExplorerPreferencesView()
    {
        InitializeComponent();
    }
}
