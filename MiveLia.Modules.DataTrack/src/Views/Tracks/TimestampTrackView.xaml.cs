/*
 * Code-behind for the time-stamped track view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Tracks
{
    internal partial class TimestampTrackView : UserControl
    {
        public TimestampTrackView()
        {
            InitializeComponent();
        }
    }
}
