/*
 * Hosts an OxyPlot SkiaSharp plot view inside a WPF control and ties it to a timeline through
 * dependency properties. Viewport and the bottom time axis update each other, and YZoom does the
 * same with the left axis. DataPoints is passed to the subclass's AddPoints and ClearPoints as its
 * collection changes. Viewport is read as a center plus a length, and ScreenToTime, TimeToScreen
 * and the X filter all map through it. Subclasses provide the PlotView and series handling, and
 * must call SetupPlot before the handlers that use the axes without a null check can run. With the
 * Select tool, left-button input drags out the Selection interval; otherwise it is re-sent to the
 * plot controller as a middle- or right-button gesture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Themes;
using MiveLia.Modules.DataTrack.Controls.Plots.Controllers;
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using MiveLia.Modules.Timeline.Api;
using Brirotra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.SkiaSharp.Wpf;
using OxyPlot.Wpf;
using PlotView = OxyPlot.SkiaSharp.Wpf.PlotView;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// Derived controls supply PlotView, AddPoints, ClearPoints and EnsureSeriesCount. The base
    /// class builds the model and axes in SetupPlot and translates mouse input and timeline
    /// bindings.
    /// </summary>
    internal abstract class PlotBase : UserControl
    {
        /// <summary>
        /// Defaults to null. Changes go to the instance handler, which moves the collection-change
        /// subscription from the old list to the new one.
        /// </summary>
        public static readonly DependencyProperty DataPointsProperty = DependencyProperty.Register(
            nameof(DataPoints), typeof(IList), typeof(PlotBase), new PropertyMetadata(null, OnDataPointsChanged));
        public static readonly DependencyProperty TrackIntervalProperty = DependencyProperty.Register(
            nameof(TrackInterval), typeof(TimeInterval), typeof(PlotBase), new PropertyMetadata(TimeInterval.Zero, OnTrackLengthChanged));
        public static readonly DependencyProperty FrequencyProperty = DependencyProperty.Register(
            nameof(Frequency), typeof(double), typeof(PlotBase), new PropertyMetadata(0.0, OnFrequencyChanged));
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            nameof(Offset), typeof(TimeSpan), typeof(PlotBase), new PropertyMetadata(TimeSpan.Zero, OnOffsetChanged));
        public static readonly DependencyProperty DataAlignmentProperty = DependencyProperty.Register(
            nameof(DataAlignment), typeof(DataAlignment), typeof(PlotBase),
            new PropertyMetadata(DataAlignment.Center, OnDataAlignmentChanged));
        /// <summary>
        /// Begin is treated as the viewport center, not its left edge:
        /// AdjustXAxisZoomBasedOnViewPort, ScreenToTime and XAxis_AxisChanged all read or write it
        /// that way.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(
            nameof(Viewport), typeof(TimeInterval), typeof(PlotBase),
            new PropertyMetadata(TimeInterval.Zero, OnViewportChanged));
        public static readonly DependencyProperty YZoomProperty = DependencyProperty.Register(
            nameof(YZoom), typeof(ValueRange), typeof(PlotBase), new PropertyMetadata(ValueRange.Zero, OnYZoomChanged));
        public static readonly DependencyProperty XAxisVisibleProperty = DependencyProperty.Register(
            nameof(XAxisVisible), typeof(bool), typeof(PlotBase), new PropertyMetadata(false, OnXAxisVisibleChanged));
        /// <summary>
        /// Used as the series count passed to EnsureSeriesCount, and it picks the fallback naming
        /// scheme in OnFeatureNamesChanged.
        /// </summary>
        public static readonly DependencyProperty ShapeProperty = DependencyProperty.Register(
            nameof(Shape), typeof(int), typeof(PlotBase), new PropertyMetadata(0, OnShapeChanged));
        public static readonly DependencyProperty FeatureNamesProperty = DependencyProperty.Register(
            nameof(FeatureNames), typeof(IEnumerable<FeatureNameEditorViewModel>), typeof(PlotBase),
            new PropertyMetadata(null, OnFeatureNamesChanged));
        public static readonly DependencyProperty MouseToolProperty = DependencyProperty.Register(
            nameof(MouseTool), typeof(TimelineMouseTool), typeof(PlotBase),
            new PropertyMetadata(TimelineMouseTool.Select, MouseToolPropertyChanged));
        /// <summary>
        /// Has no change callback. It is written by the Select drag in OnPreviewMouseMove, where
        /// Begin is the real start of the interval, unlike Viewport.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register(
            nameof(Selection), typeof(TimeInterval), typeof(PlotBase), new PropertyMetadata(TimeInterval.Zero));
        /// <summary>
        /// Executed with a null parameter on every left-button release, whichever mouse tool is
        /// active.
        /// </summary>
        public static readonly DependencyProperty OnLeftMouseButtonReleasedProperty = DependencyProperty.Register(
            nameof(OnLeftMouseButtonReleased), typeof(ICommand), typeof(PlotBase), new PropertyMetadata(null));

        /// <summary>
        /// Stays null until SetupPlot runs; OnYZoomChanged and MouseToolPropertyChanged use that to
        /// ignore changes made earlier.
        /// </summary>
        protected PlotModel _plotModel;
        private ClippedTimeSpanAxis _xAxis;
        protected LinearAxis _yAxis;
        private CustomPlotController _controller;
        /// <summary>
        /// Time under the pointer, in seconds, when a Select drag began; it anchors the Selection.
        /// </summary>
        private double _mouseDownTime;
        private bool _mouseDrag;
        /// <summary>
        /// Copy of the viewport read by XFilter during rendering. It is updated only in
        /// OnViewportChanged once the axis exists.
        /// </summary>
        private TimeInterval _viewport;
        protected abstract PlotView PlotView { get; }

        private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnDataPointsChanged((IList)e.OldValue, (IList)e.NewValue);
        }

        /// <summary>
        /// Only lists that implement INotifyCollectionChanged are handled, so a plain IList is
        /// neither added to the plot nor cleared from it.
        /// </summary>
        private void OnDataPointsChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnDataCollectionChanged;
                // The old points are cleared before the new list is attached, so the two sets
                // never mix.
                ClearPoints();
            }

            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnDataCollectionChanged;
                // The whole new list is added once here; later additions arrive one batch at a
                // time through OnDataCollectionChanged.
                AddPoints(newValue);
            }
        }

        public IList DataPoints
        {
            get => (IList)GetValue(DataPointsProperty);
            set => SetValue(DataPointsProperty, value);
        }

        private static void OnTrackLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnTrackLengthChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
        }

        protected virtual void OnTrackLengthChanged(TimeInterval oldValue, TimeInterval newValue)
        {
            // _xAxis is dereferenced without a check, so this requires SetupPlot to have run;
            // before that, SetupPlot copies TrackInterval itself.
            _xAxis.ClampTicks = newValue;
        }

        public TimeInterval TrackInterval
        {
            get => (TimeInterval)GetValue(TrackIntervalProperty);
            set => SetValue(TrackIntervalProperty, value);
        }

        private static void OnFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnFrequencyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// These hooks are empty in the base class. AlignSampleTime reads Frequency, Offset and
        /// DataAlignment at call time instead.
        /// </summary>
        protected virtual void OnFrequencyChanged(double oldValue, double newValue)
        {
        }

        public double Frequency
        {
            get => (double)GetValue(FrequencyProperty);
            set => SetValue(FrequencyProperty, value);
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnOffsetChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }

        protected virtual void OnOffsetChanged(TimeSpan oldValue, TimeSpan newValue)
        {
        }

        public TimeSpan Offset
        {
            get => (TimeSpan)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        private static void OnDataAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnDataAlignmentChanged((DataAlignment)e.OldValue, (DataAlignment)e.NewValue);
        }

        protected virtual void OnDataAlignmentChanged(DataAlignment oldValue, DataAlignment newValue)
        {
        }

        public DataAlignment DataAlignment
        {
            get => (DataAlignment)GetValue(DataAlignmentProperty);
            set => SetValue(DataAlignmentProperty, value);
        }

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnViewportChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
        }

        private void OnViewportChanged(TimeInterval oldValue, TimeInterval newValue)
        {
            // Before SetupPlot creates the axis, the change is dropped and _viewport keeps its
            // default value.
            if (_xAxis == null || oldValue == newValue)
                return;

            // Stored first so the XFilter used by the following redraw sees the new range.
            _viewport = newValue;
            AdjustXAxisZoomBasedOnViewPort();
        }

        public TimeInterval Viewport
        {
            get => (TimeInterval)GetValue(ViewportProperty);
            set => SetValue(ViewportProperty, value);
        }

        private static void OnYZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnYZoomChanged((ValueRange)e.OldValue, (ValueRange)e.NewValue);
        }

        private void OnYZoomChanged(ValueRange oldValue, ValueRange newValue)
        {
            // Ignored until SetupPlot has built the model and the Y axis.
            if (_plotModel == null)
                return;

            _yAxis.Zoom(newValue.Begin, newValue.End);
            // Passing false redraws with the new range without asking the series to update their
            // data.
            _plotModel.InvalidatePlot(false);
        }

        public ValueRange YZoom
        {
            get => (ValueRange)GetValue(YZoomProperty);
            set => SetValue(YZoomProperty, value);
        }

        private static void OnXAxisVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnXAxisVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnXAxisVisibleChanged(bool oldValue, bool newValue)
        {
            // Both _xAxis and _plotModel are used without a check, so SetupPlot must already have
            // run.
            _xAxis.IsAxisVisible = newValue;
            _plotModel.InvalidatePlot(false);
        }

        public bool XAxisVisible
        {
            get => (bool)GetValue(XAxisVisibleProperty);
            set => SetValue(XAxisVisibleProperty, value);
        }

        private static void OnShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnShapeChanged((int)e.OldValue, (int)e.NewValue);
        }

        private void OnShapeChanged(int oldValue, int newValue)
        {
            EnsureSeriesCount(newValue);
        }

        public int Shape
        {
            get => (int)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }

        private static void OnFeatureNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).OnFeatureNamesChanged((IEnumerable<FeatureNameEditorViewModel>)e.OldValue, (IEnumerable<FeatureNameEditorViewModel>)e.NewValue);
        }

        protected virtual void OnFeatureNamesChanged(IEnumerable<FeatureNameEditorViewModel> oldValue, IEnumerable<FeatureNameEditorViewModel> newValue)
        {
            // A null list leaves the existing series titles unchanged.
            if(newValue == null) 
                return;

            var series = _plotModel?.Series;
            if (series != null)
            {
                for (int s = 0; s < series.Count; ++s)
                {
                    // A missing entry, or one whose Name is null, falls back to a generated name.
                    var name = newValue.ElementAtOrDefault(s)?.Name;
                    if (name == null)
                    {
                        // Up to three series are named by letter from 'X', giving X, Y, Z. With
                        // Shape 5, the series are named F0 to F4.
                        if (Shape <= 3)
                            name = $"{(char)('X' + s)}";
                        else
                            name = $"F{s}";
                    }

                    series[s].Title = name;
                }
            }

        }

        public IEnumerable<FeatureNameEditorViewModel> FeatureNames
        {
            get => (IEnumerable<FeatureNameEditorViewModel>)GetValue(FeatureNamesProperty);
            set => SetValue(FeatureNamesProperty, value);
        }

        private static void MouseToolPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotBase)d).MouseToolPropertyChanged((TimelineMouseTool)e.NewValue);
        }

        public TimelineMouseTool MouseTool
        {
            get => (TimelineMouseTool)GetValue(MouseToolProperty);
            set => SetValue(MouseToolProperty, value);
        }

        private void MouseToolPropertyChanged(TimelineMouseTool tool)
        {
            // Tool changes made before SetupPlot has created the controller are ignored.
            if (_plotModel == null)
                return;

            switch (tool)
            {
                // Zoom-rectangle and Pan allow vertical panning, and every other tool turns it
                // off. Only the cursor differs between the two.
                case TimelineMouseTool.ZoomRectangle:
                    _controller.CanPanY = true;
                    Cursor = Cursors.Cross;
                    break;
                case TimelineMouseTool.Pan:
                    _controller.CanPanY = true;
                    Cursor = Cursors.Hand;
                    break;
                default:
                    _controller.CanPanY = false;
                    Cursor = Cursors.Arrow;
                    break;
            }

            // The chosen cursor is copied onto the hosted PlotView so that it matches this
            // control.
            PlotView.Cursor = Cursor;
        }

        public TimeInterval Selection
        {
            get => (TimeInterval)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        public ICommand OnLeftMouseButtonReleased
        {
            get => (ICommand)GetValue(OnLeftMouseButtonReleasedProperty);
            set => SetValue(OnLeftMouseButtonReleasedProperty, value);
        }
     

        /// <summary>
        /// The method is static and colors only the model passed in; the parameter just shares the
        /// field's name. With a null model, the palette is chosen but nothing is applied.
        /// </summary>
        public static void SetThemeColors(PlotModel _plotModel)
        {
            OxyColor foregroundColor;
            OxyColor majorGridLines;
            OxyColor minorGridLines;
            if (ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme))
            {
                foregroundColor = OxyColors.WhiteSmoke;
                majorGridLines = OxyColor.Parse("#444444");
                minorGridLines = OxyColor.Parse("#373738");
            }
            else
            {
                foregroundColor = OxyColors.Black;
                majorGridLines = OxyColor.Parse("#bbbbbb");
                minorGridLines = OxyColor.Parse("#aaaaaa");
            }

            if (_plotModel != null)
            {
                _plotModel.TextColor = foregroundColor;
                _plotModel.TitleColor = foregroundColor;
                _plotModel.PlotAreaBorderColor = foregroundColor;
                _plotModel.SubtitleColor = foregroundColor;
                foreach (var axis in _plotModel.Axes)
                {
                    axis.TextColor = foregroundColor;
                    axis.AxislineColor = foregroundColor;
                    axis.TitleColor = foregroundColor;
                    axis.MajorGridlineColor = majorGridLines;
                    axis.MinorGridlineColor = minorGridLines;
                    // This also colors the extra gridline at zero that SetupPlot places on the X
                    // axis.
                    axis.ExtraGridlineColor = foregroundColor;
                }

                foreach (var legend in _plotModel.Legends)
                { 
                    legend.TextColor = foregroundColor;
                    legend.LegendTextColor = foregroundColor;
                }
            }
        }

        protected double AlignSampleTime<T>(TimeCoded<T> t)
        {
            // Returns the sample's own begin, center or end time; an undefined alignment value
            // throws.
            return DataAlignment switch
            {
                DataAlignment.Begin => t.Begin,
                DataAlignment.Center => t.Center,
                DataAlignment.End => t.End,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        protected double AlignSampleTime(int sampleCount)
        {
            // Sample n covers n/Frequency to (n+1)/Frequency plus Offset. For example, at 10 Hz
            // with a 2 s offset, sample 5 begins at 2.5 s, ends at 2.6 s and has its center at
            // 2.55 s.
            double offset = Offset.TotalSeconds;
            double start = 0;
            double end = 0;
            // Only the endpoints the current alignment needs are computed, and Center needs both.
            // With Frequency at its default 0, the divisions give infinity, or NaN for sample 0.
            if (DataAlignment == DataAlignment.Begin || DataAlignment == DataAlignment.Center)
                start = sampleCount / Frequency + offset;

            if (DataAlignment == DataAlignment.End || DataAlignment == DataAlignment.Center)
                end = (sampleCount + 1) / Frequency + offset;

            return DataAlignment switch
            {
                DataAlignment.Begin => start,
                DataAlignment.Center => (start + end) / 2.0,
                DataAlignment.End => end,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        protected virtual void SetupPlot()
        {
            // Zero padding and border let the plot area fill the control. The NaN bottom margin
            // leaves that side for OxyPlot to size automatically.
            _plotModel = new PlotModel
            {
                PlotType = PlotType.XY,
                Padding = new OxyThickness(0),
                PlotAreaBorderThickness = new OxyThickness(0),
                PlotMargins = new OxyThickness(0, 3, 0, double.NaN)
            };

            _xAxis = new ClippedTimeSpanAxis
            {
                Position = AxisPosition.Bottom,
                TickStyle = TickStyle.None,
                ExtraGridlines = new double[1],
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = LineStyle.Dot,
                MinorGridlineThickness = 1.0,
                FilterFunction = XFilter,
                MaximumRange = 1e11,
                IsAxisVisible = XAxisVisible,
                ClampTicks = TrackInterval,
            };

            _plotModel.Axes.Add(_xAxis);
            // From here on, user pan and zoom on the X axis are written back into Viewport.
            _xAxis.AxisChanged += XAxis_AxisChanged;

            // The white TextColor set here is replaced by SetThemeColors below; the white tick
            // line keeps its color.
            _yAxis = new CustomYAxis
            {
                Position = AxisPosition.Left,
                TicklineColor = OxyColors.White,
                TickStyle = TickStyle.Inside,
                TextColor = OxyColors.White,
                LabelFormatter = value => value.ToString("N3", CultureInfo.InvariantCulture),
                IsPanEnabled = true,
                AxisTickToLabelDistance = -7,
                Layer = AxisLayer.AboveSeries
            };
            _plotModel.Axes.Add(_yAxis);
            // Y-axis pan and zoom are written back into YZoom, which re-applies the same range
            // through OnYZoomChanged.
            _yAxis.AxisChanged += YAxis_AxisChanged;

           SetThemeColors(_plotModel);
            PlotView.Model = _plotModel;
            // Vertical zoom is always enabled. Vertical panning is turned on and off later by
            // MouseToolPropertyChanged.
            _controller = new CustomPlotController { CanZoomY = true };
            PlotView.Controller = _controller;

            // The static theme event is subscribed only while the control is loaded, so
            // ThemeManager does not keep an unloaded control alive.
            Loaded += ControlLoaded;
            Unloaded += ControlUnloaded;
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.CurrentThemeChanged -= ThemeManager_CurrentThemeChanged;
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.CurrentThemeChanged += ThemeManager_CurrentThemeChanged;
        }

        private void ThemeManager_CurrentThemeChanged(object sender, EventArgs e)
        {
            SetThemeColors(_plotModel);

        }

        protected abstract void AddPoints(IList items);
        protected abstract void ClearPoints();

        private void AdjustXAxisZoomBasedOnViewPort(bool invalidatePlot = true)
        {
            // Viewport.Begin is the center, so the axis spans center ± half the length. For
            // example, center 10 s and length 4 s zoom the axis to 8–12 s.
            var halfLength = Viewport.Length / 2;
            var begin = Viewport.Begin - halfLength;
            _xAxis?.Zoom(begin.TotalSeconds, (Viewport.Begin + halfLength).TotalSeconds);

            if (invalidatePlot)
                PlotView.InvalidatePlot(false);
        }

        protected abstract void EnsureSeriesCount(int count);

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The tool decides whether the press becomes a plot-controller gesture or starts a
            // Select drag.
            switch (MouseTool)
            {
                case TimelineMouseTool.ZoomRectangle:
                {
                    // A rectangle zoom is one-shot: the tool returns to Select, which also resets
                    // the cursor, before the press is forwarded.
                    MouseTool = TimelineMouseTool.Select;
                    var args = e.ToMouseDownEventArgs(this);
                    // The left-button press is relayed as a middle-button press, so it drives
                    // whatever the controller binds to that button.
                    args.ChangedButton = OxyMouseButton.Middle;
                    PlotView.ActualController.HandleMouseDown(PlotView, args);
                    break;
                }
                case TimelineMouseTool.Pan:
                {
                    var args = e.ToMouseDownEventArgs(this);
                    // In Pan mode, the left button is relayed as the right button.
                    args.ChangedButton = OxyMouseButton.Right;
                    PlotView.ActualController.HandleMouseDown(PlotView, args);
                    break;
                }
                default:
                {
                    // Records the anchor in seconds. The base call keeps normal handling for
                    // Select and any other tool.
                    _mouseDownTime = ScreenToTime(e.GetPosition(this).X);
                    _mouseDrag = true;
                    base.OnPreviewMouseLeftButtonDown(e);
                    break;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Ends any Select drag; the command then runs for every tool.
            _mouseDrag = false;
            base.OnPreviewMouseLeftButtonUp(e);
            OnLeftMouseButtonReleased?.Execute(null);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // While dragging with Select, the selection runs from the anchor to the pointer in
            // whichever order makes the length positive.
            if (_mouseDrag && MouseTool == TimelineMouseTool.Select)
            {
                var pos = ScreenToTime(e.GetPosition(this).X);
                var length = Math.Abs(pos - _mouseDownTime);
                // For example, a press at 4.0 s followed by a move to 2.5 s gives a selection
                // starting at 2.5 s with a length of 1.5 s.
                var begin = pos < _mouseDownTime ? pos : _mouseDownTime;
                Selection = new TimeInterval(begin, length);
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Sends a mouse-up to the controller so an active gesture is not left running
            // off-control. A rectangle drag is also ended here, because pressing already switched
            // the tool to Select.
            if (MouseTool != TimelineMouseTool.ZoomRectangle)
            {
                var position = e.GetPosition(this);
                var up = new OxyMouseEventArgs { Position = new ScreenPoint(position.X, position.Y) };
                PlotView.ActualController.HandleMouseUp(PlotView, up);
                base.OnMouseLeave(e);
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            // Only the position is sent with the mouse-up; no button is set on the event.
            var up = new OxyMouseEventArgs { Position = new ScreenPoint(position.X, position.Y) };
            PlotView.ActualController.HandleMouseUp(PlotView, up);
            base.OnMouseRightButtonUp(e);
        }

        private void XAxis_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            // Converts the axis range to the center-plus-length form of Viewport: 8–12 s becomes
            // center 10 s and length 4 s. OnViewportChanged then zooms the axis back to the same
            // range, and because WPF skips equal values, the round trip stops there.
            var mid = (_xAxis.ActualMaximum + _xAxis.ActualMinimum) / 2;
            var length = _xAxis.ActualMaximum - _xAxis.ActualMinimum;
            Viewport = new TimeInterval(mid, length);
        }

        private void YAxis_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            // Writes the current Y range back so bindings follow user pan and zoom.
            YZoom = ValueRange.MinMax(_yAxis.ActualMinimum, _yAxis.ActualMaximum);
        }

        protected double ScreenToTime(double pixel)
        {
            // A zero-length viewport has no scale, so 0 is returned instead of dividing by zero.
            if (Viewport.Length == TimeSpan.Zero)
                return 0;
            // For example, with center 10 s, length 4 s and a 400 px width, the scale is 0.01 s
            // per pixel and the left edge is 8 s, so pixel 100 maps to 9 s.
            var pixelInSeconds = Viewport.Length.TotalSeconds / ActualWidth;
            var timelineBegin = Viewport.Begin - Viewport.Length / 2;
            return pixel * pixelInSeconds + timelineBegin.TotalSeconds;
        }

        protected double TimeToScreen(double seconds)
        {
            if (Viewport.Length == TimeSpan.Zero)
                return 0;
            var width = ActualWidth;
            var viewportLengthInSeconds = Viewport.Length.TotalSeconds;
            var pixelPerSecond = width / viewportLengthInSeconds;
            var timelineBegin = Viewport.Begin - Viewport.Length / 2;
            // This is the inverse of ScreenToTime: with the same viewport, 9 s maps back to (9 −
            // 8) × 100 = pixel 100.
            return (seconds - timelineBegin.TotalSeconds) * pixelPerSecond;
        }

        private bool XFilter(double x)
        {
            // Accepts values strictly between _viewport.Begin minus one full length and
            // _viewport.End. Since Begin is the center, center 10 s with length 4 s gives a lower
            // bound of 6 s.
            return x > (_viewport.Begin - _viewport.Length).TotalSeconds && x < _viewport.End.TotalSeconds;
        }

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only appends and resets are supported; the source list must never remove, replace or
            // move items.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddPoints(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    throw new ArgumentOutOfRangeException();
                case NotifyCollectionChangedAction.Reset:
                    // A reset rebuilds the points from the full current DataPoints list.
                    ClearPoints();
                    AddPoints(DataPoints);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
