/*
 * Code-behind for the File menu control, which the module adds to the shell's main menu.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Views;

/// <summary>
/// FileMenu.xaml 的互動邏輯
/// </summary>
partial class FileMenu : UserControl
{
    public FileMenu()
    {
        InitializeComponent();
    }
}
