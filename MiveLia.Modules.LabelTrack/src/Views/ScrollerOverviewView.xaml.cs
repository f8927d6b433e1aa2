/*
 * Code-behind for the scroller overview view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views
{
    internal partial class ScrollerOverviewView
    {
        public ScrollerOverviewView()
        {
            InitializeComponent();
        }
    }
}
