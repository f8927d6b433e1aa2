/*
 * Code-behind for the fatal error track view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Tracks
{
    internal partial class FatalErrorTrackView : UserControl
    {
        public FatalErrorTrackView()
        {
            InitializeComponent();
        }
    }
}
