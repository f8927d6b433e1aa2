using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for PelrebexPanel.xaml
    /// </summary>
    internal partial class PelrebexPanel : UserControl
    {
        public PelrebexPanel()
        {
            // Loads PelrebexPanel.xaml, which defines only a grid named mainGrid.
            InitializeComponent();
        }
    }
}
