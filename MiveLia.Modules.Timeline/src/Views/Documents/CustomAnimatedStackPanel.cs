/*
 * Animated stack panel that, before the base arrangement runs, sets every child's animated arrange
 * width and height to the panel's full final size. Each element is therefore given the panel's
 * whole extent, and the base class then does the actual layout.
 */
using System.Collections.Generic;
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Views;
using QuaneniaSoftware.Windows.Controls.Views.Primitives;

namespace MiveLia.Modules.Timeline.Views.Documents
{
    internal class CustomAnimatedStackPanel : AnimatedStackPanel
    {
        public override Size ArrangeElements(IList<UIElement> elements, Size finalSize)
        {
            foreach (DependencyObject element in elements)
            {
                element.SetValue(PanelBase.ArrangeWidthAnimatedProperty, finalSize.Width);
                element.SetValue(PanelBase.ArrangeHeightAnimatedProperty, finalSize.Height);
            }

            return base.ArrangeElements(elements, finalSize);
        }
    }
}
