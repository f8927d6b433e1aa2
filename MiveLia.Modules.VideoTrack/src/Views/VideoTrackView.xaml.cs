using System.Windows.Controls;

namespace MiveLia.Modules.VideoTrack.Views;

/// <summary>
/// Interaction logic for VideoTrackView.xaml
/// </summary>
internal partial class VideoTrackView: UserControl
{
    /// <summary>
    /// Only loads the XAML; this code-behind holds no logic.
    /// </summary>
    public VideoTrackView()
    {
        InitializeComponent();
    }
}
