/*
 * Starts a move drag-and-drop from the element when the mouse moves with the left button held and
 * a drag handler is set. The handler's data is wrapped under the Serializable format.
 */
using System.Windows;
using System.Windows.Input;
using Brirotra.GraphView.Api;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class DraggableBehavior : Microsoft.Xaml.Behaviors.Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(IDragHandler), typeof(DraggableBehavior),
            new FrameworkPropertyMetadata(null));

        public IDragHandler Handler
        {
            get { return (IDragHandler)GetValue(HandlerProperty); }
            set { SetValue(HandlerProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseMove -= OnMouseMove;
            base.OnDetaching();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Handler is { } dragHandler && e.LeftButton == MouseButtonState.Pressed)
            {
                // GetData is called when the drag starts; DoDragDrop returns only after the drop
                // finishes or is cancelled.
                var dataObject = new DataObject(DataFormats.Serializable, dragHandler.GetData());
                DragDrop.DoDragDrop(AssociatedObject, dataObject, DragDropEffects.Move);
            }
        }
    }
}
