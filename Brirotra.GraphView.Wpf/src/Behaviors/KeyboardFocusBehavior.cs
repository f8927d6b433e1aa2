/*
 * Gives the graph control keyboard focus whenever it is pressed with the mouse or receives a drop,
 * so its key bindings can fire. It makes the control focusable on attach and clears that on
 * detach. While the control holds keyboard focus, it keeps a handler subscribed to
 * CanExecuteChanged of every bound command, adding the subscriptions on focus gain and removing
 * them on focus loss.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Input;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    /// <summary>
    /// Ensures that GraphControl gets keyboard focus when interacted with (mouse clicked, item dropped)
    /// </summary>
    public class KeyboardFocusBehavior : Behavior<Controls.GraphControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // An element that is not focusable ignores focus requests, so this has to be set
            // before either focus handler runs.
            AssociatedObject.Focusable = true;
            // The tunneling preview event is raised before the bubbling MouseDown, so focus is
            // taken even when a child element handles the click.
            AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
            AssociatedObject.Drop += OnDrop;
            AssociatedObject.GotKeyboardFocus += OnGotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus += OnLostKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.LostKeyboardFocus -= OnLostKeyboardFocus;
            AssociatedObject.GotKeyboardFocus -= OnGotKeyboardFocus;
            AssociatedObject.Drop -= OnDrop;
            AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
            AssociatedObject.Focusable = false;

            base.OnDetaching();
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.Focus();
            Keyboard.Focus(AssociatedObject);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            AssociatedObject.Focus();
            Keyboard.Focus(AssociatedObject);
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            foreach (InputBinding keyBinding in AssociatedObject.InputBindings)
            {
                if (keyBinding.Command != null)
                {
                    keyBinding.Command.CanExecuteChanged += OnCanExecuteChanged;
                }
            }
        }

        /// <summary>
        /// Mirrors OnGotKeyboardFocus over the same InputBindings collection, removing each
        /// subscription that method added.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            foreach (InputBinding keyBinding in AssociatedObject.InputBindings)
            {
                if (keyBinding.Command != null)
                {
                    keyBinding.Command.CanExecuteChanged -= OnCanExecuteChanged;
                }
            }
        }

        private static void OnCanExecuteChanged(object? sender, EventArgs e)
        {
        }
    }
}
