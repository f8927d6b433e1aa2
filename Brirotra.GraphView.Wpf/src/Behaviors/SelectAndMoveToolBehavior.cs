/*
 * Turns mouse presses, moves and releases on a graph control into selection and move calls on a
 * handler. A press on a selectable item picks, extends or toggles the selection according to the
 * button and modifier keys. A left press on empty space starts a rectangle selection, drawn by an
 * optional preview path on the overlay canvas. While the mouse is captured, moves either redraw
 * that rectangle or move the selected items by the mouse delta, and the release applies the
 * rectangle to the selection. The _isDragSelecting flag links these handlers and is reset only
 * when capture is lost.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Controls;
using Brirotra.GraphView.Wpf.Internal.Extensions;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class SelectAndMoveToolBehavior : MouseInteractionToolBehavior<SelectAndMoveToolBehavior>
    {
        /// <summary>
        /// Receives every selection and move request; while it is null, presses are ignored and the
        /// mouse is never captured.
        /// </summary>
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(ISelectAndMoveHandler), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// When false, Shift counts as not pressed, so a Shift press starts a fresh selection
        /// instead of extending it.
        /// </summary>
        public static readonly DependencyProperty CanShiftExtendSelectionProperty = DependencyProperty.Register(
            nameof(CanShiftExtendSelection), typeof(bool), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// When false, Control counts as not pressed, so a Control press on a selected item leaves
        /// it selected instead of toggling it off.
        /// </summary>
        public static readonly DependencyProperty CanControlToggleSelectionProperty = DependencyProperty.Register(
            nameof(CanControlToggleSelection), typeof(bool), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty CanDragSelectProperty = DependencyProperty.Register(
            nameof(CanDragSelect), typeof(bool), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// When false, moves while captured do nothing unless a rectangle selection is in progress.
        /// </summary>
        public static readonly DependencyProperty CanDragMoveProperty = DependencyProperty.Register(
            nameof(CanDragMove), typeof(bool), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Added to the overlay canvas for a rectangle selection; its Data is redrawn on each move
        /// and cleared when capture is lost.
        /// </summary>
        public static readonly DependencyProperty DragSelectionPreviewPathProperty = DependencyProperty.Register(
            nameof(DragSelectionPreviewPath), typeof(Path), typeof(SelectAndMoveToolBehavior),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Set by a left press on empty space and cleared on lost capture; it decides whether moves
        /// redraw the rectangle or move items, and whether release applies a rectangle selection.
        /// </summary>
        private bool _isDragSelecting;

        public ISelectAndMoveHandler Handler
        {
            get => (ISelectAndMoveHandler)GetValue(HandlerProperty);
            set => SetValue(HandlerProperty, value);
        }

        public bool CanShiftExtendSelection
        {
            get => (bool)GetValue(CanShiftExtendSelectionProperty);
            set => SetValue(CanShiftExtendSelectionProperty, value);
        }

        public bool CanControlToggleSelection
        {
            get => (bool)GetValue(CanControlToggleSelectionProperty);
            set => SetValue(CanControlToggleSelectionProperty, value);
        }

        public bool CanDragSelect
        {
            get => (bool)GetValue(CanDragSelectProperty);
            set => SetValue(CanDragSelectProperty, value);
        }

        public bool CanDragMove
        {
            get => (bool)GetValue(CanDragMoveProperty);
            set => SetValue(CanDragMoveProperty, value);
        }

        public Path DragSelectionPreviewPath
        {
            get => (Path)GetValue(DragSelectionPreviewPathProperty);
            set => SetValue(DragSelectionPreviewPathProperty, value);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e, out bool captureMouse)
        {
            captureMouse = false;

            // No capture here, so the move and release handlers do nothing for presses on a
            // connector.
            if (e.OriginalSource is DependencyObject d && d.TryFindParent<ConnectorControl>() != null)
            {
                // Do not capture if clicking on a port. Not even dragging the preview port.
                return;
            }

            bool isLeft = e.LeftButton == MouseButtonState.Pressed;
            bool isRight = e.RightButton == MouseButtonState.Pressed;
            bool isPressed = isLeft || isRight;
            if (isPressed)
            {
                var handler = Handler;
                if (handler != null)
                {
                    bool isShift = CanShiftExtendSelection && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
                    bool isControl = CanControlToggleSelection && Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
                    // A null result means empty space was hit, which leads to rectangle selection
                    // on a left press.
                    var hitSelectable = MousePointHitTest<ContentControl>(c => c != null && c.Content is ISelectable)?.Content as ISelectable;

                    if (hitSelectable != null)
                    {
                        // We hit a selectable!
                        bool isSelected = hitSelectable.IsSelected;
                        // With item A unselected and no modifiers, the handler gets DeselectAll
                        // then Select(A); with Shift it gets only Select(A); if A is selected and
                        // Control is held, it gets Deselect(A).
                        if (isLeft)
                        {
                            if (isSelected && isControl)
                            {
                                // Control click to toggle without extending selection
                                handler.Deselect(hitSelectable);
                            }
                            else if (!isSelected)
                            {
                                if (!isShift && !isControl) // If we're doing extended or toggled selection, don't do this part.
                                {
                                    // Start fresh selection
                                    handler.DeselectAll();
                                }

                                handler.Select(hitSelectable);
                            }

                            // else no-operation: just apply normal drag to last selection, regardless if
                            // it was just result of a SHIFT EXTENDED or new selection resulting of previous block.
                        }
                        else if (isRight && !isSelected)
                        {
                            handler.DeselectAll();
                            handler.Select(hitSelectable);
                        }
                    }
                    else if (isLeft)
                    {
                        // Began selecting area via dragging
                        if (!isShift && !isControl) // If we're doing extended or toggled selection, don't do this part.
                        {
                            // Start fresh selection
                            handler.DeselectAll();
                        }

                        var preview = DragSelectionPreviewPath;
                        // The _isDragSelecting check keeps the preview from being added to the
                        // canvas a second time.
                        if (preview != null && !_isDragSelecting)
                        {
                            // If needed and possible, create and display drag selection preview
                            preview.Data = CreateMouseDragRectGeometry();
                            // With no overlay canvas the preview is not shown, but the rectangle
                            // selection still proceeds.
                            AssociatedObject!.OverlayCanvas?.Children.Add(preview);
                        }
                        _isDragSelecting = true;
                    }

                    // Only left presses capture, so moves and releases are handled only for left
                    // drags.
                    if (isLeft)
                    {
                        // We capture the mouse (in base behavior class) and track drag movement.
                        captureMouse = true;
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Nothing happens unless the mouse is captured, a handler is set and a move delta is
            // available.
            if (HasCapturedMouse &&
                Handler is { } handler &&
                MouseMoveDelta is { } v)
            {
                if (_isDragSelecting)
                {
                    // Data is set only at press time, so a preview assigned after the press stays
                    // empty and is not redrawn.
                    if (DragSelectionPreviewPath is { Data: not null } path)
                    {
                        path.Data = CreateMouseDragRectGeometry();
                    }
                }
                else if (CanDragMove)
                {
                    // The screen-space delta is converted before moving, so the handler works in
                    // view-model units.
                    handler.MoveSelected(v.ToViewModelVector());
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Note: It's possible to send a mouse up when not connected for instance by pressing
            //       the left button before the file dialog is shown or window becomes active.
            //       #PreventOnBlockedMouseUp
            if (HasCapturedMouse &&
                Handler is { } handler)
            {
                // Modifier keys are read again here, so the key state at release decides the
                // result, not the state at press.
                if (_isDragSelecting && this.MouseDragRectHitTest<ContentControl>(c => c != null && c.Content is ISelectable) is { } contentControls)
                {
                    bool isShift = CanShiftExtendSelection && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
                    bool isControl = CanControlToggleSelection && Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
                    if (!isShift && !isControl) // If we're doing extended or toggled selection, don't do this part.
                    {
                        // Start fresh selection
                        handler.DeselectAll();
                    }

                    // Computed after any DeselectAll, so it reads IsSelected as the handler left
                    // it. With Control held over A (selected) and B (not), A is deselected and B
                    // selected; with Shift alone, A stays and B is added.
                    var notSelected = contentControls.Where(c => c.Content is ISelectable {IsSelected: false }).Select(c => (ISelectable)c.Content).ToList();

                    if (isControl)
                    {
                        var selected = contentControls.Where(c => c.Content is ISelectable {IsSelected: true }).Select(c => (ISelectable)c.Content).ToList();
                        handler.Deselect(selected);
                    }

                    handler.Select(notSelected);
                }
            }
        }

        protected override void OnLostMouseCapture()
        {
            if (DidCaptureMouse)
            {
                _isDragSelecting = false;
                if (DragSelectionPreviewPath is { } path)
                {
                    // Clearing the overlay and nulling Data makes OnMouseMove skip redrawing until
                    // the next left press on empty space sets Data again.
                    AssociatedObject!.OverlayCanvas?.Children.Clear();
                    path.Data = null;
                }
            }
        }
    }
}
