/*
 * Code-behind for a panel view that only loads its XAML layout and adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for NetworkPanel.xaml
    /// </summary>
    internal partial class NetworkPanel : UserControl
    {
        public NetworkPanel()
        {
            InitializeComponent();
        }
    }
}
