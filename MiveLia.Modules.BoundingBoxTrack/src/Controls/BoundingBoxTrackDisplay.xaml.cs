/*
 * Code-behind for a user control that reads its DataContext as a label track and clips its
 * drawing; rendering adds nothing beyond the base class.
 */
using MiveLia.Modules.Timeline.Api;
using System.Windows.Controls;

namespace MiveLia.Modules.BoundingBoxTrack.Controls;

/// <summary>
/// Interaction logic for BoundingBoxTrackDisplay.xaml
/// </summary>
internal partial class BoundingBoxTrackDisplay : UserControl
{
    /// <summary>
    /// The cast throws if DataContext holds a non-null object that is not an ILabelTrack.
    /// </summary>
    public ILabelTrack? ViewModel => (ILabelTrack?)DataContext;

    public BoundingBoxTrackDisplay()
    {
        InitializeComponent();

        ClipToBounds = true;
    }

    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
    }
}
