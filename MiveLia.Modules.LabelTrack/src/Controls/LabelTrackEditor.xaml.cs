/*
 * A WPF control that draws a track's labels as rectangles over a time viewport and lets the user
 * select, move, resize and open labels with the mouse. OnRender draws every label, then draws the
 * selected one again on top with the selected border brush, and it is invalidated whenever the
 * label set, any label's properties, the viewport, the selected label, the menu or the icon
 * changes. OnMouseDown hit-tests through GetLabel and records the pressed label's start and
 * duration. OnMouseMove then turns the pixel delta into seconds and applies it, or stretches the
 * Selection interval when no label was pressed. OnMouseUp and OnMouseLeave end the drag.
 * ScreenToTime and TimeToScreen share one mapping in which Viewport.Begin is the centre of the
 * visible window.
 */
using Brirotra;
using Brirotra.Logger;
using MiveLia.Modules.LabelTrack.ViewModels;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.UndoRedo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveLia.Modules.LabelTrack.Controls
{
  /// <summary>
  /// Interaction logic for LabelTrackEditor.xaml
  /// </summary>
  internal partial class LabelTrackEditor : UserControl
  {
    /// <summary>
    /// The change callback moves PropertyChanged subscriptions from the old collection to the new
    /// one, so edits to any label's properties repaint the control.
    /// </summary>
    public static readonly DependencyProperty LabelsProperty =
      DependencyProperty.Register(nameof(Labels), typeof(IEnumerable<ILabel>), typeof(LabelTrackEditor),
        new PropertyMetadata(null, Labels_PropertyChanged));

    /// <summary>
    /// Half-width in pixels of the hit zone around the pointer: a label edge within 6 px on either
    /// side counts as a Left or Right grab.
    /// </summary>
    private static readonly int LABEL_CLICK_EDGE_WIDTH = 6;

    public static readonly DependencyProperty LabelContextMenuProperty =
      DependencyProperty.Register(nameof(LabelContextMenu), typeof(ContextMenu), typeof(LabelTrackEditor),
        new PropertyMetadata(null, ContextMenu_PropertyChanged));

    /// <summary>
    /// Read only during a left-edge drag, to bracket the paired Start and Duration writes; when it
    /// is null those writes still happen.
    /// </summary>
    public static readonly DependencyProperty UndoRedoContextProperty =
      DependencyProperty.Register(nameof(UndoRedoContext), typeof(IUndoRedoContext), typeof(LabelTrackEditor), new PropertyMetadata(null));

    /// <summary>
    /// Begin is treated as the centre of the visible window, not its left edge. The default Zero
    /// suppresses rendering and makes both coordinate conversions return 0.
    /// </summary>
    public static readonly DependencyProperty ViewportProperty =
      DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(LabelTrackEditor), new PropertyMetadata(TimeInterval.Zero, Viewport_PropertyChanged));

    public static readonly DependencyProperty LabelBorderBrushProperty =
      DependencyProperty.Register(nameof(LabelBorderBrush), typeof(Brush), typeof(LabelTrackEditor), new PropertyMetadata(null));

    public static readonly DependencyProperty LabelBorderThicknessProperty =
      DependencyProperty.Register(nameof(LabelBorderThickness), typeof(double), typeof(LabelTrackEditor), new PropertyMetadata(1.0));

    public static readonly DependencyProperty LabelFillBrushProperty =
      DependencyProperty.Register(nameof(LabelFillBrush), typeof(Brush), typeof(LabelTrackEditor), new PropertyMetadata(null));

    public static readonly DependencyProperty SelectedBorderBrushProperty =
      DependencyProperty.Register(nameof(SelectedBorderBrush), typeof(Brush), typeof(LabelTrackEditor), new PropertyMetadata(null));

    public static readonly DependencyProperty SelectedLabelProperty =
      DependencyProperty.Register(nameof(SelectedLabel), typeof(ILabel), typeof(LabelTrackEditor), new PropertyMetadata(null, OnSelectedLabelChanged));

    /// <summary>
    /// Written by mouse down and mouse move when the press lands outside any label; this control
    /// never reads it.
    /// </summary>
    public static readonly DependencyProperty SelectionProperty =
      DependencyProperty.Register(nameof(Selection), typeof(TimeInterval), typeof(LabelTrackEditor), new PropertyMetadata(TimeInterval.Zero));

    /// <summary>
    /// Gates all pointer editing. When false, clicks select nothing, drags move nothing and the
    /// cursor stays Hand; only double-click and the right-click menu still work.
    /// </summary>
    public static readonly DependencyProperty CanSelectProperty =
      DependencyProperty.Register(nameof(CanSelect), typeof(bool), typeof(LabelTrackEditor), new PropertyMetadata(false));

    public static readonly DependencyProperty MessageIconProperty =
      DependencyProperty.Register(nameof(MessageIcon), typeof(ImageSource), typeof(LabelTrackEditor), new PropertyMetadata(null, OnMessageIconChanged));

    /// <summary>
    /// Executed with ViewModel as its parameter when the left button is released over empty space.
    /// </summary>
    public static readonly DependencyProperty OnLeftMouseButtownReleaseProperty =
      DependencyProperty.Register(nameof(OnLeftMouseButtownRelease), typeof(ICommand), typeof(LabelTrackEditor), new PropertyMetadata(null));

    /// <summary>
    /// Which part of a label lies under the pointer. None is used only inside GetLabel to mean
    /// "missed this label"; a miss on all labels comes back as a null label with Center.
    /// </summary>
    public enum LabelRegion
    {
      None,
      Center,
      Left,
      Right,
    }

    /// <summary>
    /// Direct cast, so a DataContext that is not an ILabelTrack throws InvalidCastException when
    /// this is read.
    /// </summary>
    public ILabelTrack ViewModel => (ILabelTrack)DataContext;

    /// <summary>
    /// Set only between a mouse down on a label and the next mouse up or leave; while set,
    /// OnMouseMove drags this label instead of selecting an interval.
    /// </summary>
    private ILabel? _mouseDownLabel;
    /// <summary>
    /// The start and duration captured at mouse down; each move applies the total pixel delta to
    /// these original values, so repeated moves do not accumulate error.
    /// </summary>
    private double _mouseDownLabelDuration = 0;
    private double _mouseDownLabelStart = 0;
    /// <summary>
    /// Reset to (0,0) on mouse up and leave, and OnMouseMove treats X &lt;= 0 as "no drag in
    /// progress".
    /// </summary>
    private Point _mouseDownPoint;
    /// <summary>
    /// Anchor time in seconds of an interval selection; the interval always spans from this anchor
    /// to the pointer's current time.
    /// </summary>
    private double _mouseSelectionStart = 0;
    private LabelRegion _mouseDownRegion = LabelTrackEditor.LabelRegion.None;

    public LabelTrackEditor()
    {
      InitializeComponent();

      // Labels that are partly off-screen are drawn at negative x or past the width; clipping
      // keeps them inside the control.
      this.ClipToBounds = true;
    }

    /// <summary>
    /// Copy, Cut and Delete are enabled for any selected label, but the execute handlers act only
    /// when it is an EditableLabel; for other ILabel types they do nothing.
    /// </summary>
    void CanExecuteCopyCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedLabel != null;
    }

    void ExecuteCopyCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if (SelectedLabel is not EditableLabel editable)
        return;

      editable.CopyCommand.Execute(null);
    }

    void CanExecuteCutCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedLabel != null;
    }

    void ExecuteCutCommand(object sender, ExecutedRoutedEventArgs e)
    {
      (SelectedLabel as EditableLabel)?.CutCommand.Execute(null);
    }

    void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedLabel != null;
    }

    void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
    {
      (SelectedLabel as EditableLabel)?.DeleteCommand.Execute(null);
    }

    private static void Labels_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LabelTrackEditor)d).OnLabelsPropertyChanged(e.OldValue as IEnumerable<ILabel>, e.NewValue as IEnumerable<ILabel>);
    }

    public IEnumerable<ILabel> Labels
    {
      get { return (IEnumerable<ILabel>)GetValue(LabelsProperty); }
      set { SetValue(LabelsProperty, value); }
    }

    /// <summary>
    /// Unsubscribes from the old labels before subscribing to the new ones, so a label present in
    /// both ends up with exactly one handler. When the collection also raises CollectionChanged,
    /// adds and removes are tracked from then on.
    /// </summary>
    private void OnLabelsPropertyChanged(IEnumerable<ILabel> oldLabels, IEnumerable<ILabel> newLabels)
    {
      if (oldLabels != null)
      {
        foreach (var label in oldLabels)
          label.PropertyChanged -= OnLabelPropertyChanged;

        if (oldLabels is INotifyCollectionChanged oldNotified)
          oldNotified.CollectionChanged -= OnLabelsCollectionChanged;
      }

      if (newLabels != null)
      {
        foreach (var label in newLabels)
          label.PropertyChanged += OnLabelPropertyChanged;

        if (newLabels is INotifyCollectionChanged newNotified)
          newNotified.CollectionChanged += OnLabelsCollectionChanged;
      }

      InvalidateVisual();
    }

    /// <summary>
    /// Only items that implement INotifyPropertyChanged are hooked or unhooked, and the control
    /// repaints once for each collection change.
    /// </summary>
    void OnLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (var changed in e.OldItems.OfType<INotifyPropertyChanged>())
          changed.PropertyChanged -= OnLabelPropertyChanged;
      }

      if (e.NewItems != null)
      {
        foreach (var changed in e.NewItems.OfType<INotifyPropertyChanged>())
          changed.PropertyChanged += OnLabelPropertyChanged;
      }

      InvalidateVisual();
    }

    void OnLabelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      InvalidateVisual();
    }

    private static void ContextMenu_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LabelTrackEditor)d).InvalidateVisual();
    }

    public ContextMenu LabelContextMenu
    {
      get { return (ContextMenu)GetValue(LabelContextMenuProperty); }
      set { SetValue(LabelContextMenuProperty, value); }
    }

    public IUndoRedoContext UndoRedoContext
    {
      get { return (IUndoRedoContext)GetValue(UndoRedoContextProperty); }
      set { SetValue(UndoRedoContextProperty, value); }
    }

    private static void Viewport_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LabelTrackEditor)d).InvalidateVisual();
    }

    public TimeInterval Viewport
    {
      get { return (TimeInterval)GetValue(ViewportProperty); }
      set { SetValue(ViewportProperty, value); }
    }

    public Brush LabelBorderBrush
    {
      get { return (Brush)GetValue(LabelBorderBrushProperty); }
      set { SetValue(LabelBorderBrushProperty, value); }
    }

    public double LabelBorderThickness
    {
      get { return (double)GetValue(LabelBorderThicknessProperty); }
      set { SetValue(LabelBorderThicknessProperty, value); }
    }

    public Brush LabelFillBrush
    {
      get { return (Brush)GetValue(LabelFillBrushProperty); }
      set { SetValue(LabelFillBrushProperty, value); }
    }

    public Brush SelectedBorderBrush
    {
      get { return (Brush)GetValue(SelectedBorderBrushProperty); }
      set { SetValue(SelectedBorderBrushProperty, value); }
    }

    public ILabel SelectedLabel
    {
      get { return (ILabel)GetValue(SelectedLabelProperty); }
      set { SetValue(SelectedLabelProperty, value); }
    }

    private static void OnSelectedLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LabelTrackEditor)d).InvalidateVisual();
    }

    public TimeInterval Selection
    {
      get { return (TimeInterval)GetValue(SelectionProperty); }
      set { SetValue(SelectionProperty, value); }
    }

    public bool CanSelect
    {
      get { return (bool)GetValue(CanSelectProperty); }
      set { SetValue(CanSelectProperty, value); }
    }

    public ImageSource MessageIcon
    {
      get { return (ImageSource)GetValue(MessageIconProperty); }
      set { SetValue(MessageIconProperty, value); }
    }

    private static void OnMessageIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LabelTrackEditor)d).InvalidateVisual();
    }

    public ICommand OnLeftMouseButtownRelease
    {
      get => (ICommand)GetValue(OnLeftMouseButtownReleaseProperty);
      set => SetValue(OnLeftMouseButtownReleaseProperty, value);
    }


    /// <summary>
    /// A left press with CanSelect either starts a label drag or starts an interval selection. Any
    /// other press only records the point.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);

      var point = e.GetPosition(this);

      var (label, region) = GetLabel(point);

      // Recorded for every press, so OnMouseMove can compute a drag delta from it.
      _mouseDownPoint = point;

      if (e.LeftButton == MouseButtonState.Pressed && CanSelect)
      {
        if (label != null)
        {
          _mouseDownRegion = region;
          _mouseDownLabel = label;
          _mouseDownLabelStart = label.Start;
          _mouseDownLabelDuration = label.Duration;
          SelectedLabel = label;

          e.Handled = true;

          // Make sure we get the keyboard events.
          FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
        }
        else
        {
          // A press on empty space clears the selected label and starts a zero-length interval at
          // the pointer's time, which OnMouseMove then stretches.
          _mouseSelectionStart = ScreenToTime(point.X);
          SelectedLabel = null;
          Selection = new TimeInterval(_mouseSelectionStart, 0);
          e.Handled = true;

          // Clears focus in the scope so routed Copy, Cut and Delete stop reaching this editor
          // once nothing is selected.
          if (IsFocused)
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
        }
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      var point = e.GetPosition(this);

      // Three modes, checked in order: dragging the pressed EditableLabel, stretching an interval
      // while the left button is down, and otherwise setting the hover cursor.
      if (_mouseDownLabel is EditableLabel editableLabel)
      {
        // Resizing label
        if (Viewport.Length > TimeSpan.Zero && ActualWidth > 0.0 && CanSelect)
        {
          // An X of 0 or less means no press was recorded; a press exactly at the left edge is
          // also treated this way.
          if (_mouseDownPoint.X <= 0)
            return;

          // Example: a 10 s viewport on a 500 px control gives 0.02 s/px. A 25 px drag right gives
          // dt = 0.5 s, so Center moves Start by +0.5, Left moves Start by +0.5 and shrinks
          // Duration by 0.5 (the end stays put), and Right grows Duration by 0.5.
          var pixelToTime = Viewport.Length / ActualWidth;
          var dt = (point.X - _mouseDownPoint.X) * pixelToTime;

          switch (_mouseDownRegion)
          {
            case LabelRegion.Center:
              // Moving label
              editableLabel.Start = _mouseDownLabelStart + dt.TotalSeconds;
              break;

            case LabelRegion.Left:
              // Only the left-edge drag writes two properties; they are bracketed between
              // BeginTransaction and EndTransaction on every mouse-move event.
              UndoRedoContext?.BeginTransaction(($"[{editableLabel.Track.Name}] Label begin changed", ActionType.ChangeProperties), editableLabel);
              editableLabel.Start = _mouseDownLabelStart + dt.TotalSeconds;
              editableLabel.Duration = _mouseDownLabelDuration - dt.TotalSeconds;
              UndoRedoContext?.EndTransaction();
              break;

            case LabelRegion.Right:
              editableLabel.Duration = _mouseDownLabelDuration + dt.TotalSeconds;
              break;
          }

          InvalidateVisual();

          return;
        }
      }

      if (e.LeftButton == MouseButtonState.Pressed && CanSelect)
      {
        // Select interval
        var currentPoint = e.GetPosition(this);
        // Example: anchor 4.0 s and pointer at 2.5 s give start 2.5 s and length 1.5 s, so
        // dragging left or right both yield a positive length.
        var currentTime = ScreenToTime(currentPoint.X);
        var seconds = Math.Abs(currentTime - _mouseSelectionStart);
        var start = currentTime < _mouseSelectionStart ? currentTime : _mouseSelectionStart;
        Selection = new TimeInterval(start, seconds);
        return;
      }
      else
      {
        // Hover only: the cursor shows what a press here would do, a two-way arrow to move the
        // label or a one-way arrow to resize one edge.
        var (label, region) = GetLabel(point);

        if (CanSelect)
        {
          if (label != null)
          {
            switch (region)
            {
              case LabelRegion.Center:
                Cursor = Cursors.ScrollWE;
                break;

              case LabelRegion.Left:
                Cursor = Cursors.ScrollW;
                break;

              case LabelRegion.Right:
                Cursor = Cursors.ScrollE;
                break;

              default:
                break;
            }
          }
          else
            Cursor = Cursors.Arrow;

          return;
        }
        else
        {
          // Without CanSelect the cursor is Hand everywhere, over labels or not.
          Cursor = Cursors.Hand;
        }
      }
    }

    /// <summary>
    /// Opens the properties dialog for an EditableLabel under the pointer whether or not CanSelect
    /// is set.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        var (label, region) = GetLabel(e.GetPosition(this));

        if (label is EditableLabel editableLabel)
        {
          editableLabel.ShowPropertiesDialog();
        }
      }

      base.OnMouseDoubleClick(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e) 
    {
      base.OnMouseLeave(e);
      _mouseDownLabel = null;
      _mouseDownPoint = new Point();
    }

    /// <summary>
    /// Drag state is cleared before anything else, so any button release ends a move or resize.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);
      _mouseDownLabel = null;
      _mouseDownPoint = new Point();

      var point = e.GetPosition(this);
      var (label, region) = GetLabel(point);

      // A right-click on a label selects it and opens LabelContextMenu at the pointer with the
      // label as its DataContext, so LabelContextMenu must be set for this path.
      if (e.ChangedButton == MouseButton.Right && label != null)
      {
        SelectedLabel = label;
        var menu = LabelContextMenu;
        menu.DataContext = label;
        menu.PlacementTarget = this;
        menu.Placement = PlacementMode.MousePoint;
        menu.IsOpen = true;
        e.Handled = true;
        return;
      }
      else if (e.ChangedButton == MouseButton.Left && label == null)
      {
        // A press on empty space starts an interval selection, so this command also runs at the
        // end of a selection drag.
        this.OnLeftMouseButtownRelease?.Execute(ViewModel);
      }
    }

    /// <summary>
    /// Nothing is drawn until Labels is set and Viewport is non-zero.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);

      if (Labels == null || Viewport == TimeInterval.Zero)
        return;

      foreach (var label in Labels)
        DrawLabel(drawingContext, label, false);

      // The selected label is drawn a second time on top so its border is not hidden by
      // overlapping labels; the Contains check skips a selection that is not in the current
      // collection.
      if (SelectedLabel != null && this.Labels.Contains(SelectedLabel))
        DrawLabel(drawingContext, SelectedLabel, true);
    }

    protected void DrawLabel(DrawingContext drawingContext, ILabel label, bool selected)
    {
      double width = this.ActualWidth;
      // Example: a 500 px control showing 10 s gives 50 px/s. A 2 s label starting at 16 s, in a
      // viewport with Begin 20 s, maps to x = 50 and spans 100 px, to x = 150.
      var pixels_per_second = width / this.Viewport.Length.TotalSeconds;
      var labelWidth = label.Duration * pixels_per_second;
      // Clamped to the control width; it is used only to limit text width, while the rectangle
      // itself uses the full labelWidth.
      var rectWidth = Math.Min(label.Duration * pixels_per_second, this.ActualWidth);

      var labelScreenStart = TimeToScreen(label.Start);
      var labelScreenEnd = labelScreenStart + labelWidth;

      // Labels with zero or negative duration, or lying wholly left or right of the view, are
      // skipped along with their comment icon.
      if (labelWidth <= 0)
        return;

      if (labelScreenEnd < 0)
        return;

      if (labelScreenStart > width)
        return;

      try
      {
        var boundingBox = new Rect(labelScreenStart, 0, labelWidth, this.ActualHeight);

        Pen pen = new Pen(selected ? this.SelectedBorderBrush : this.LabelBorderBrush, LabelBorderThickness);
        drawingContext.DrawRectangle(this.LabelFillBrush, pen, boundingBox);

        // Text needs more than 12 px (6 px padding each side) and a visible left edge, so a label
        // that starts off-screen to the left gets no text.
        if (labelWidth - 12 > 0 && labelScreenStart > 0)
        {

          var maxTextWidth = rectWidth - 12;

          var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

          var ft = new FormattedText(label.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            typeface, FontSize, this.Foreground, 1.0)
          {
            MaxLineCount = 1
          };

          // The width is capped only when the measured text is wider than the space; with one line
          // allowed, longer text is cut to fit.
          ft.MaxTextWidth = ft.Width > maxTextWidth ? maxTextWidth : 0.0;

          drawingContext.DrawText(ft, new Point(labelScreenStart + 6, 3));

          // Confidence is formatted as a whole-number percentage with the invariant culture, so
          // 0.873 is shown as "87 %".
          var ft2 = new FormattedText($"{label.Confidence:P0}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
          typeface, FontSize, this.Foreground, 1.0);

          ft2.MaxTextWidth = ft2.Width > maxTextWidth ? maxTextWidth : 0.0;
          ft2.MaxLineCount = 1;

          // The second line sits directly below the label text, offset by the first line's height.
          drawingContext.DrawText(ft2, new Point(labelScreenStart + 6, 3 + ft.Height));
        }
      }
      catch (Exception ex)
      {
        AppLog.WriteError(nameof(LabelTrackEditor), $"Failed to draw label. {ex.Message}");
      }

      // A 16×16 icon centred horizontally on the label's right edge, shown for any label whose
      // comment is not blank.
      if (!string.IsNullOrWhiteSpace(label.Comment) && MessageIcon != null)
      {
        drawingContext.DrawImage(MessageIcon, new Rect(new Point(labelScreenEnd - 8.0, 0.0), new Size(16.0, 16.0)));
      }
    }

    /// <summary>
    /// Hit test over a time window: the pointer ±6 px, converted to seconds. Left is checked before
    /// Right, so a label shorter than the window reports Left. Center needs the whole window inside
    /// the label. The selected label is tested first, then labels in enumeration order, and the
    /// first hit wins.
    /// </summary>
    private (ILabel? label, LabelRegion region) GetLabel(Point point)
    {
      if (Labels == null || Labels.Any() == false)
        return (null, LabelRegion.Center);

      // Example: at 50 px/s, 6 px is 0.12 s. A pointer at 16.05 s gives a window of 15.93–16.17 s,
      // which contains a label start at 16 s, so that label reports Left.
      var pointL = ScreenToTime(point.X - LABEL_CLICK_EDGE_WIDTH);
      var pointR = ScreenToTime(point.X + LABEL_CLICK_EDGE_WIDTH);

      var labels = this.Labels;

      LabelRegion CheckBounds(ILabel label)
      {
        var labelStart = label.Start;
        var labelEnd = label.Start + label.Duration;

        if (pointL <= labelStart && pointR >= labelStart)
          return LabelRegion.Left;

        if (pointL <= labelEnd && pointR >= labelEnd)
          return LabelRegion.Right;

        if (pointL >= labelStart && pointR <= labelEnd)
          return LabelRegion.Center;

        return LabelRegion.None;
      }

      if (SelectedLabel != null && labels.Contains(SelectedLabel))
      {
        // If the selected label is overlapping another label, prioritize the selected label.
        var region = CheckBounds(SelectedLabel);
        if (region != LabelRegion.None)
          return (SelectedLabel, region);
      }

      foreach (var label in labels)
      {
        var region = CheckBounds(label);
        if (region != LabelRegion.None)
          return (label, region);
      }

      return (null, LabelRegion.Center);
    }

    /// <summary>
    /// The left edge of the view is Begin - Length/2. Example: with Begin 20 s, Length 10 s and a
    /// 500 px width, pixel 250 maps to 250 × 0.02 + 15 = 20 s. Returns 0 while Labels is unset.
    /// </summary>
    private double ScreenToTime(double pixel)
    {
      if (Labels == null || Viewport == TimeInterval.Zero)
        return 0.0;

      var pixelToTime = Viewport.Length / this.ActualWidth;
      var start = Viewport.Begin - Viewport.Length / 2.0;
      return (pixel * pixelToTime + start).TotalSeconds;
    }

    /// <summary>
    /// Inverse of ScreenToTime. With the same viewport, 16 s maps to (16 - 15) × 50 = 50 px.
    /// Returns 0 while Labels is unset or Viewport is Zero.
    /// </summary>
    private double TimeToScreen(double seconds)
    {
      if (Labels == null || Viewport == TimeInterval.Zero)
        return 0.0;

      var width = this.ActualWidth;
      var pixels_per_second = width / Viewport.Length.TotalSeconds;
      var start = (Viewport.Begin - Viewport.Length / 2.0).TotalSeconds;
      return (seconds - start) * pixels_per_second;
    }
  }
}
