/*
 * Code-behind for the Open With dialog; it keeps the list's first column as wide as the list.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Views.Dialogs;

/// <summary>
/// Interaction logic for OpenWithDialog.xaml
/// </summary>
partial class OpenWithDialog : UserControl
{
    public OpenWithDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The column gets the list width minus the vertical scroll bar width, so a 300-pixel list with
    /// a 17-pixel bar gets a 283-pixel column and no horizontal scroll.
    /// </summary>
    private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var listView = (ListView)sender;
        var myGridView = (GridView)listView.View;
        var workingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
        myGridView.Columns[0].Width = workingWidth;
    }

    private void ListMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }
}
