/*
 * Lets a graph control accept drag-and-drop. While dragging, the drop effect is granted only when
 * CanDrop is set and the assigned IDropHandler accepts the dragged data. On drop, the data goes to
 * that handler together with the pointer position in canvas terms. Attaching turns on AllowDrop
 * and hooks DragOver and Drop, and detaching undoes all three.
 */
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class DropZoneBehavior : Behavior<Controls.GraphControl>
    {
        public static readonly DependencyProperty HandlerProperty
            = DependencyProperty.Register(
                nameof(Handler),
                typeof(IDropHandler),
                typeof(DropZoneBehavior),
                new FrameworkPropertyMetadata(default(IDropHandler)));

        /// <summary>
        /// Defaults to false, so OnDragOver refuses every drag until a binding or setter turns it
        /// on.
        /// </summary>
        public static readonly DependencyProperty CanDropProperty
            = DependencyProperty.Register(
                nameof(CanDrop),
                typeof(bool),
                typeof(DropZoneBehavior),
                new FrameworkPropertyMetadata(default(bool)));

        public IDropHandler? Handler
        {
            get => (IDropHandler)GetValue(HandlerProperty);
            set => SetValue(HandlerProperty, value);
        }

        public bool CanDrop
        {
            get => (bool)GetValue(CanDropProperty);
            set => SetValue(CanDropProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.AllowDrop = true;
            AssociatedObject.DragOver += OnDragOver;
            AssociatedObject.Drop += OnDrop;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Drop -= OnDrop;
            AssociatedObject.DragOver -= OnDragOver;
            AssociatedObject.AllowDrop = false;

            base.OnDetaching();
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only the first format the data object reports is read, and every condition in this
            // chain must hold for the drag to show a permitted effect.
            var canDrop = (CanDrop && Handler is IDropHandler handler && e.Data.GetData(e.Data.GetFormats().FirstOrDefault()) is object data && handler.CanDrop(data));
            if (canDrop == true)
            {
                // Granting AllowedEffects accepts whichever effects the drag source offered.
                e.Effects = e.AllowedEffects;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (Handler is IDropHandler handler && e.Data.GetData(e.Data.GetFormats().FirstOrDefault()) is object data)
            {
                var sourceCanvasLayer = AssociatedObject.CanvasLayer;
                if (sourceCanvasLayer is not null)
                {
                    // The position is taken relative to the canvas layer and shifted by the
                    // negated OffsetX and OffsetY before conversion. MouseInteractionToolBehavior
                    // builds MouseDownPoint and MousePoint the same way, so both give the handler
                    // points in one space.
                    var sourcePoint = e.GetPosition(sourceCanvasLayer);
                    handler.OnDrop(data, sourcePoint.OffsettedBy(-AssociatedObject.OffsetX, -AssociatedObject.OffsetY).ToViewModelPoint());
                }
            }
        }
    }
}
