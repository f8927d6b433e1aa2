/*
 * Code-behind for a dialog view that only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SyntiantEdgeDialog.xaml
    /// </summary>
    internal partial class SyntiantEdgeDialog : UserControl
    {
        public SyntiantEdgeDialog()
        {
            InitializeComponent();
        }
    }
}
