/*
 * Code-behind for a dialog view that enables its accept button only when the visual tree under it
 * holds no validation errors. The state is recomputed on Enter and on every keyboard focus change
 * inside the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveLia.Modules.NatrixEdge.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for TestOptionsDialog.xaml
    /// </summary>
    internal partial class TestOptionsDialog : UserControl
    {
        /// <summary>
        /// Instantiates an instance of a <see cref="TestOptionsDialog"/> class.
        /// </summary>
        public TestOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recursive check that returns false as soon as the element or any descendant has a
        /// validation error, and true only after the whole subtree has been visited.
        /// </summary>
        static bool IsValid(DependencyObject parent)
        {
            // Validate all the bindings on the parent
            if (Validation.GetHasError(parent))
                return false;

            // Validate all the bindings on the children
            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (!IsValid(child))
                    return false;
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Recheck first so that committing a field with Enter updates the accept button
                // before focus leaves it.
                acceptButton.IsEnabled = IsValid(this);
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            // The key is left unhandled, so base processing still sees it.
            base.OnKeyDown(e);
        }

        /// <inheritdoc/>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            acceptButton.IsEnabled = IsValid(this);
        }

        /// <inheritdoc/>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Entering a field also refreshes the button, covering errors raised while focus was
            // elsewhere.
            acceptButton.IsEnabled = IsValid(this);
        }
    }
}
