/*
 * Code-behind for the time visualizer control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Visualizers
{
    internal partial class TimeVisualizer : UserControl
    {
        public TimeVisualizer()
        {
            InitializeComponent();
        }
    }
}
