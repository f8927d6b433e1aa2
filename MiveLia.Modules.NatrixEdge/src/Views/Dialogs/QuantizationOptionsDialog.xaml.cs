/*
 * Code-behind for a dialog view that keeps its accept button enabled only while no element in its
 * visual tree reports a binding validation error. The check walks the whole tree and is rerun when
 * the user presses Enter and whenever keyboard focus enters or leaves the control, so the button
 * tracks each field as it is edited.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveLia.Modules.NatrixEdge.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for QuantizationOptionsDialog.xaml
    /// </summary>
    internal partial class QuantizationOptionsDialog : UserControl
    {
        /// <summary>
        /// Instantiates an instance of a <see cref="QuantizationOptionsDialog"/> class.
        /// </summary>
        public QuantizationOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Depth-first walk that stops at the first element whose Validation.HasError is set. A
        /// single invalid field anywhere in the tree therefore disables acceptance, and a leaf with
        /// no error counts as valid.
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
                // Revalidate before moving on, so the button state already reflects the value just
                // typed.
                acceptButton.IsEnabled = IsValid(this);
                // Focus changes on child elements bubble up to this control, so the move also runs
                // the focus handlers below.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            // The event is not marked handled, so the key still gets its normal processing after
            // the check.
            base.OnKeyDown(e);
        }

        /// <inheritdoc/>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Runs after the base handler, so the base handling of focus leaving has already run
            // when the tree is rechecked.
            acceptButton.IsEnabled = IsValid(this);
        }

        /// <inheritdoc/>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            acceptButton.IsEnabled = IsValid(this);
        }
    }
}
