/*
 * Code-behind for the mouse value inspector visualizer view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Visualizers
{
    /// <summary>
    /// Interaction logic for FocusBarChartView.xaml
    /// </summary>
    internal partial class FocusBarChartView : UserControl
    {
        public FocusBarChartView()
        {
            InitializeComponent();
        }
    }
}
