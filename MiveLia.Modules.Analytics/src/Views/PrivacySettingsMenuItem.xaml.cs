/*
 * Code-behind for the menu item that AnalyticsModule adds to the shell's main menu; its
 * constructor only loads the XAML.
 */
using MiveLia.Modules.Analytics.Api;
using Prism.Ioc;
using System.Windows.Controls;

namespace MiveLia.Modules.Analytics.Views;
public partial class PrivacySettingsMenuItem : UserControl
{
    public PrivacySettingsMenuItem() => InitializeComponent();
}
