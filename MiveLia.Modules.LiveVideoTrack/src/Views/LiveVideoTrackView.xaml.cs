using System.Windows.Controls;

namespace MiveLia.Modules.LiveVideoTrack.Views;

/// <summary>
/// Interaction logic for LiveVideoTrackView.xaml
/// </summary>
internal partial class LiveVideoTrackView : UserControl
{
    /// <summary>
    /// The XAML declares no content, so this view draws nothing of its own.
    /// </summary>
    public LiveVideoTrackView()
    {
        InitializeComponent();
    }
}
