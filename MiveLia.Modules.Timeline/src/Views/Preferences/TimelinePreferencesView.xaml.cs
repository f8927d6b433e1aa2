/*
 * Code-behind for the timeline preferences page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Preferences
{
    public partial class TimelinePreferencesView : UserControl
    {
        public TimelinePreferencesView()
        {
            InitializeComponent();
        }
    }
}
