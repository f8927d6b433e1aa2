/*
 * Code-behind for the compact time visualizer; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Visualizers
{
    internal partial class TimeVisualizerMini : UserControl
    {
        public TimeVisualizerMini()
        {
            InitializeComponent();
        }
    }
}
