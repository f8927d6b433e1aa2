/*
 * Code-behind for a line-series overview control; it only loads its XAML markup, with no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Scroller
{
    /// <summary>
    /// Interaction logic for LineSeriesScrollerView.xaml
    /// </summary>
    internal partial class LineSeriesOverviewView : UserControl
    {
        public LineSeriesOverviewView()
        {
            InitializeComponent();
        }
    }
}
