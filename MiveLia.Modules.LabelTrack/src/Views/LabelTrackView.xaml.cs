/*
 * Track view code-behind that adds window-level keyboard shortcuts for label tracks. While loaded,
 * it listens to its window's PreviewKeyDown. When its track is highlighted, Ctrl+V pastes and
 * Ctrl+W creates a label on the editable track found under the mouse pointer. The handler moves to
 * the current window on each load and is removed on unload.
 */
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.LabelTrack.Views
{
    internal partial class LabelTrackView
    {
        private Window _window;

        public LabelTrackView()
        {
            InitializeComponent();
            Loaded += LabelTrackView_Loaded;
            Unloaded += LabelTrackView_Unloaded;
        }

        private void LabelTrackView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
                _window.PreviewKeyDown -= WindowPreviewKeyDown;
        }

        private void LabelTrackView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the view is reparented; detaching from the old window
            // first keeps a single subscription at a time.
            if (_window != null)
                _window.PreviewKeyDown -= WindowPreviewKeyDown;
            
            _window = Window.GetWindow(this);

            _window.PreviewKeyDown += WindowPreviewKeyDown;
        }
        
        private void WindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (!(DataContext is ILabelTrack track))
                return;
            
            if (!track.Highlight)
                return;
            
            switch (e.Key)
            {
                case Key.V when e.KeyboardDevice.Modifiers == ModifierKeys.Control:
                {
                    // The target comes from the element under the mouse, not from this view's
                    // DataContext, so the paste goes to whichever editable track the pointer is
                    // over.
                    var trackVm = GetDataContext<IEditableLabelTrack>(Mouse.DirectlyOver as FrameworkElement);
                    trackVm?.PasteLabelCommand.Execute(null);
                    break;
                }
                case Key.W:
                {
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.Control)
                        return;
                    
                    var trackVm = GetDataContext<IEditableLabelTrack>(Mouse.DirectlyOver as FrameworkElement);
                    if (trackVm == null)
                        return;
                    
                    trackVm.NewLabelCommand.Execute(null);
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree until an element's DataContext is a T, and returns default when
        /// the chain ends or a parent is not a FrameworkElement.
        /// </summary>
        private static T GetDataContext<T>(FrameworkElement obj)
        {
            if (obj == null)
                return default;
            
            if (obj.DataContext is T context) 
                return context;
            
            return GetDataContext<T>(System.Windows.Media.VisualTreeHelper.GetParent(obj) as FrameworkElement);
        }
    }
}
