using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Interaction logic for TrackTitle.xaml
    /// </summary>
    public partial class TrackTitle : UserControl
    {
        public TrackTitle()
        {
            // Loads the XAML content; the markup declares no children.
            InitializeComponent();
        }
    }
}
