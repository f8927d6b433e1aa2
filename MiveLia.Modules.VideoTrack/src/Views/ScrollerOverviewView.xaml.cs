using System.Windows.Controls;

namespace MiveLia.Modules.VideoTrack.Views;

/// <summary>
/// Interaction logic for ScrollerOverviewView.xaml
/// </summary>
internal partial class ScrollerOverviewView: UserControl
{
    /// <summary>
    /// Only loads the XAML; this code-behind holds no logic.
    /// </summary>
    public ScrollerOverviewView()
    {
        InitializeComponent();
    }
}
