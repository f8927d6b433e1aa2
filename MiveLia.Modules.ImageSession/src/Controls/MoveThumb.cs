/*
 * Moves an annotation box on a canvas while its thumb is dragged. The thumb's DataContext must be
 * a control whose TemplatedParent is a ContentPresenter placed on the Canvas. Each drag delta is
 * added to that presenter's Canvas.Left and Canvas.Top, but only when the presenter's DataContext
 * is an annotation view model.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MiveLia.Modules.ImageSession.ViewModels;

namespace MiveLia.Modules.ImageSession.Controls;

public class MoveThumb : Thumb
{
    public MoveThumb()
    {
        DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
    }

    private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (DataContext is Control control && control.TemplatedParent is ContentPresenter contentPresenter)
        {
            var imageSessionLabelTrackAnnotationViewModel = contentPresenter?.DataContext as ImageSessionLabelTrackAnnotationViewModel;
            if (imageSessionLabelTrackAnnotationViewModel is null)
            {
                return;
            }

            var newLeft = Canvas.GetLeft(contentPresenter) + e.HorizontalChange;
            var newTop = Canvas.GetTop(contentPresenter) + e.VerticalChange;
            Canvas.SetLeft(contentPresenter, newLeft);
            Canvas.SetTop(contentPresenter, newTop);
        }
    }
}
