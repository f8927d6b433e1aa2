/*
 * Keeps an element centered on its layout position by setting negative left and top margins of
 * half its new size on every size change, so a 100x40 element gets the margin (-50,-20,0,0).
 */
using System.Windows;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class CenterBehavior : Microsoft.Xaml.Behaviors.Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += OnSizeChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= OnSizeChanged;
            base.OnDetaching();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AssociatedObject.Margin = new Thickness(-e.NewSize.Width * 0.5, -e.NewSize.Height * 0.5, 0, 0);
        }
    }
}
