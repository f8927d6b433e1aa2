/*
 * Track view that, while loaded, watches key presses on its host window before focused controls
 * see them. When its track is highlighted, Ctrl+V and Ctrl+W run the paste and new-label commands.
 * The command target is the editable track found by walking up the visual tree from the element
 * under the mouse pointer.
 */
using MiveLia.Modules.Timeline.Api;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveLia.Modules.BoundingBoxTrack.Views;

/// <summary>
/// Interaction logic for BoundingBoxTrackView.xaml
/// </summary>
internal partial class BoundingBoxTrackView : UserControl
{
    /// <summary>
    /// Kept so the handler can later be removed from the same window it was added to.
    /// </summary>
    private Window? _window;

    public BoundingBoxTrackView()
    {
        InitializeComponent();
        Loaded += LabelTrackView_Loaded;
        Unloaded += LabelTrackView_Unloaded;
    }

    private void LabelTrackView_Unloaded(object sender, RoutedEventArgs e)
    {
        // Detaching means a window that outlives this view no longer calls into it.
        if (_window != null)
            _window.PreviewKeyDown -= WindowPreviewKeyDown;
    }

    private void LabelTrackView_Loaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again, for example after re-parenting, so the old subscription is
        // removed first to avoid a double handler.
        if (_window != null)
            _window.PreviewKeyDown -= WindowPreviewKeyDown;

        _window = Window.GetWindow(this);

        if (_window != null)
            _window.PreviewKeyDown += WindowPreviewKeyDown;
    }

    private void WindowPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Keys already handled by an earlier preview handler are ignored.
        if (e.Handled)
            return;

        if (DataContext is not ILabelTrack viewModel)
            return;

        // Only the highlighted track reacts, so other track views on the same window leave the key
        // alone.
        if (!viewModel.Highlight)
            return;

        switch (e.Key)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+V does not match.
            case Key.V when e.KeyboardDevice.Modifiers == ModifierKeys.Control:
                // The target is the track under the mouse, which need not be this view's own
                // track; with nothing found, the paste is skipped.
                var dataContext = GetDataContext<IEditableLabelTrack>(Mouse.DirectlyOver as FrameworkElement);
                dataContext?.PasteLabelCommand.Execute(null);
                break;
            case Key.W when e.KeyboardDevice.Modifiers == ModifierKeys.Control:
                var context = GetDataContext<IEditableLabelTrack>(Mouse.DirectlyOver as FrameworkElement);
                if (context is null)
                    return;

                context.NewLabelCommand.Execute(null);

                break;

        }


    }

    /// <summary>
    /// Returns the first DataContext of type T, walking up from obj. For example, a TextBlock
    /// inside a track whose DataContext is an IEditableLabelTrack resolves after one or more parent
    /// steps. The search returns default once a parent is not a FrameworkElement or the root is
    /// passed.
    /// </summary>
    private static T? GetDataContext<T>(FrameworkElement? obj)
    {
        if (obj is null)
            return default;

        var dataContext = obj.DataContext;

        if (dataContext is T resolved)
            return resolved;

        return GetDataContext<T>(VisualTreeHelper.GetParent(obj) as FrameworkElement);
    }
}
