using System.Windows.Controls;

namespace MiveLia.Modules.Analytics.Views.Preferences;

/// <summary>
/// Interaction logic for AnalyticsPreferencesView.xaml
/// </summary>
public partial class AnalyticsPreferencesView : UserControl
{
    /// <summary>
    /// View for the privacy preferences page.
    /// </summary>
    public AnalyticsPreferencesView()
    {
        InitializeComponent();
    }
}
