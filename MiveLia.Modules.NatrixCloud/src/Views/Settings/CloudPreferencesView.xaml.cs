/*
 * Preferences page that the module registers with the shell; it only loads its XAML.
 */
#nullable enable
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Settings;

public partial class CloudPreferencesView : UserControl
{
    public CloudPreferencesView()
    {
        InitializeComponent();
    }
}
