/*
 * Code-behind for the timeline document view, bound to an ITimelineDocument: it sizes the
 * visualizer row and saves that choice to user settings, maps mouse X to the timeline's MouseTime,
 * reports the hovered track to the shared timeline service, routes undo/redo and writes track
 * resizes back to their view models.
 */
using Brirotra;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.Controls;
using MiveLia.Modules.Timeline.Properties;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.Modules.Timeline.Views.Documents;

internal partial class TimelineView
{
    /// <summary>
    /// The default comes from the saved setting, so a new view opens in the last chosen state.
    /// </summary>
    public static readonly DependencyProperty VisualizerRowVisibleProperty = DependencyProperty.Register(
        nameof(VisualizerRowVisible),
        typeof(bool),
        typeof(TimelineView),
        new PropertyMetadata(Properties.Settings.Default.TrackUtilsPanelVisible, OnVisualizerRowVisibleChanged));

    private readonly ITimelineService _timelineService;

    private static void OnVisualizerRowVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimelineView)d).OnVisualizerRowVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    private void OnVisualizerRowVisibleChanged(bool oldValue, bool newValue)
    {
        // Hidden collapses the row to Auto height, while shown gives it a fixed 200 pixels.
        if (!newValue)
        {
            VisualizersGridRow.Height = GridLength.Auto;
        }
        else
        {
            VisualizersGridRow.Height = new GridLength(200, GridUnitType.Pixel);
        }

        // Saving the value here makes the next view's default match it.
        Properties.Settings.Default.TrackUtilsPanelVisible = newValue;
    }

    public bool VisualizerRowVisible
    {
        get => (bool)GetValue(VisualizerRowVisibleProperty);
        set => SetValue(VisualizerRowVisibleProperty, value);
    }

    private ITimelineDocument Document => (ITimelineDocument)DataContext;

    public TimelineView()
    {
        InitializeComponent();

        _timelineService = Api.Services.TimelineService;

        // Setting a value equal to the default raises no change callback, so the row height is set
        // directly below.
        VisualizerRowVisible = Properties.Settings.Default.TrackUtilsPanelVisible;
        if (VisualizerRowVisible)
        {
            VisualizersGridRow.Height = new GridLength(200, GridUnitType.Pixel);
        }

        // Clears the highlight so the service does not keep a track from a view that is no longer
        // shown.
        Unloaded += TimelineView_Unloaded;
    }

    private void TimelineView_Unloaded(object sender, RoutedEventArgs e)
    {
        _timelineService.HighlightTrack = null;
    }

    private void MainContainerOnMouseMove(object sender, MouseEventArgs e)
    {
        if (Document.Timeline == null) return;

        var tv = Document.Timeline;
        var viewport = tv.Viewport;
        var cursor = TimeCursor;
        // Begin is treated as the centre of the viewport: with Length 10 and width 500 px, each
        // pixel is 0.02; Begin 20 gives a left edge of 15, so X 250 maps to 20.
        var dur_per_pixel = viewport.Length / cursor.ActualWidth;
        var viewport_begin = viewport.Begin - (viewport.Length / 2);

        tv.MouseTime = e.GetPosition(cursor).X * dur_per_pixel + viewport_begin;
    }

    private void OnTrackMouseMove(object sender, MouseEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is ITrackViewModel trackViewModel)
        {
            // Hovering any track element makes its track the highlighted one.
            _timelineService.HighlightTrack = trackViewModel;
        }
    }

    private void OnMouseLeaveTrack(object sender, MouseEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is ITrackViewModel)
        {
            _timelineService.HighlightTrack = null;
        }
    }

    private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
    {
        // With no timeline loaded, undo stays disabled; otherwise it is enabled only while its
        // stack has entries.
        e.CanExecute = Document.Timeline?.UndoRedoContext.UndoStack.Any() ?? false;
    }

    private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = Document.Timeline?.UndoRedoContext.RedoStack.Any() ?? false;
    }

    private void ExecutedUndo(object sender, ExecutedRoutedEventArgs e)
    {
        Document.Timeline?.UndoRedoContext.Undo();
    }

    private void ExecutedRedo(object sender, ExecutedRoutedEventArgs e)
    {
        Document.Timeline?.UndoRedoContext.Redo();
    }

    private void TrackSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is QuaneniaSoftware.Windows.Controls.ResizableContentControl ccont)
        {
            // Only resizable tracks take the control's new height.
            if (ccont.DataContext is TrackViewModelBase { CanResize: true } tvm)
            {
                tvm.Height = e.NewSize.Height;
            }
        }
    }
}
