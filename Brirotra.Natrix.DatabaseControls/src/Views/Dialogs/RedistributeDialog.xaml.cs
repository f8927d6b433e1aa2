/*
 * Code-behind for a WPF dialog that loads its XAML content and opens any hyperlink clicked inside
 * it in the system browser through SystemBrowserHelper.
 */
using System.Windows.Controls;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using MiveLia.Wpf.Utils;
using Navigation = System.Windows.Navigation;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs;

public partial class RedistributeDialog
{
    public RedistributeDialog()
    {
        InitializeComponent();
    }

    private void Hyperlink_OnRequestNavigate(object sender, Navigation.RequestNavigateEventArgs e)
    {
        SystemBrowserHelper.OpenBrowser(e.Uri.ToString());
    }
}
