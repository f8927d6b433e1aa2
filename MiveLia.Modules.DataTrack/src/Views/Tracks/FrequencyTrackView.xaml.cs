/*
 * Code-behind for the frequency track view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Tracks
{
    internal partial class FrequencyTrackView : UserControl
    {
        public FrequencyTrackView()
        {
            InitializeComponent();
        }
    }
}
