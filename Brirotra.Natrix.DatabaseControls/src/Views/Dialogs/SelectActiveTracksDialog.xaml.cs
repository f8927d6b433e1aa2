/*
 * Code-behind for a WPF dialog whose constructor only loads the content declared in its XAML.
 */
using System.Windows.Controls;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs;

public partial class SelectActiveTracksDialog
{
    public SelectActiveTracksDialog()
    {
        InitializeComponent();
    }
}
