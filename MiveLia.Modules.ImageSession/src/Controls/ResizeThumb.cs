/*
 * Resizes an annotation box on a canvas by dragging its edge thumbs. The thumb's own
 * VerticalAlignment and HorizontalAlignment choose which edges it moves, so a corner thumb changes
 * two. Top and left drags shift the presenter's Canvas position and shrink its size by the same
 * amount, so the opposite edge stays put. Bottom and right drags change only Height or Width.
 * Sizes at or below 2 are not applied.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MiveLia.Modules.ImageSession.ViewModels;

namespace MiveLia.Modules.ImageSession.Controls;

public class ResizeThumb : Thumb
{
    public ResizeThumb()
    {
        DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
    }

    private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (DataContext is not ContentControl { DataContext: ImageSessionLabelTrackAnnotationViewModel annotationViewModel, TemplatedParent: ContentPresenter contentPresenter })
        {
            return;
        }

        switch (VerticalAlignment)
        {
            case System.Windows.VerticalAlignment.Top:
                if (annotationViewModel.BoundingBox.Top is > 0 and < 1)
                {
                    // The shrink is capped at ActualHeight minus MinHeight. With ActualHeight 50
                    // and MinHeight 10, dragging down 60 gives deltaH 40, which moves the top down
                    // 40 and leaves a height of 10.
                    double deltaH = Math.Min(e.VerticalChange, contentPresenter.ActualHeight - contentPresenter.MinHeight);
                    var height = contentPresenter.Height - deltaH;

                    if (height >= 2)
                    {
                        Canvas.SetTop(contentPresenter, Canvas.GetTop(contentPresenter) + deltaH);
                        height = contentPresenter.Height - deltaH;
                        if (height > 2)
                            contentPresenter.Height = height;
                    }

                }
                break;
            case System.Windows.VerticalAlignment.Bottom:
                // Negating the drag makes a downward drag grow the box: a VerticalChange of 10
                // gives deltaBottom -10, and Height rises by 10.
                var deltaBottom = Math.Min(-e.VerticalChange, contentPresenter.ActualHeight - contentPresenter.MinHeight);
                var adjustedHeight = contentPresenter.Height - deltaBottom;

                if (adjustedHeight > 2)
                    contentPresenter.Height = adjustedHeight;
                break;
        }

        switch (HorizontalAlignment)
        {
            case System.Windows.HorizontalAlignment.Left:
                if (annotationViewModel.BoundingBox.Left is > 0 and < 1)
                {
                    double deltaW = Math.Min(e.HorizontalChange, contentPresenter.ActualWidth - contentPresenter.MinWidth);
                    var width = contentPresenter.Width - deltaW;

                    if (width >= 2)
                    {
                        Canvas.SetLeft(contentPresenter, Canvas.GetLeft(contentPresenter) + deltaW);
                        contentPresenter.Width = contentPresenter.Width - deltaW;
                    }

                }
                break;
            case System.Windows.HorizontalAlignment.Right:
                // Same mirroring as the bottom edge: dragging right by 10 widens the box by 10.
                double delta = Math.Min(-e.HorizontalChange, contentPresenter.ActualWidth - contentPresenter.MinWidth);
                double newWidth = contentPresenter.Width - delta;
                if (newWidth > 2)
                    contentPresenter.Width = newWidth;
                break;
        }

        // Marks the drag handled so the event does not route any further.
        e.Handled = true;
    }
}
