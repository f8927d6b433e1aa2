/*
 * Code-behind for a WPF dialog that loads its XAML content and focuses its text box once loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs;

public partial class RenameTrackDialog
{
    public RenameTrackDialog()
    {
        InitializeComponent();
    }

    private void RenameDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        textBox.Focus();
    }
}
