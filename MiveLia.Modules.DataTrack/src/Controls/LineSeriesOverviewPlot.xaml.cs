/*
 * Draws a compact line plot of a data track's values over time, with both axes hidden. The
 * DataPoints list becomes points in one of two ways: float[] items are placed by sample count,
 * Frequency and Offset, and TimeCoded<float[]> items are placed by their own time code. Each point
 * takes the largest value in its item's array. If the bound list raises change notifications,
 * appended items are added one batch at a time and a reset reloads the whole list, while a change
 * to Frequency, Offset or DataAlignment rebuilds every point through UpdatePlot. Viewport and
 * Timeline changes only re-zoom the x axis through UpdateScale.
 */
using MiveLia.Modules.DataTrack.Controls.Plots;
using MiveLia.Modules.Timeline.Api;
using Brirotra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.SkiaSharp.Wpf;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Controls
{
    /// <summary>
    /// Interaction logic for LineSeriesOverviewPlot.xaml
    /// </summary>
    internal partial class LineSeriesOverviewPlot : UserControl
    {
        private LinearAxis _xAxis;
        private LinearAxis _yAxis;
        private PlotModel _model;
        private CustomLineSeries _series;
        /// <summary>
        /// _renderViewBegin and _renderViewEnd keep the last x range passed to Zoom, so UpdateScale
        /// can skip a zoom and redraw when the range has not moved.
        /// </summary>
        private TimeSpan _renderViewBegin;
        private TimeSpan _renderViewEnd;

        /// <summary>
        /// Viewport and Timeline only decide which x range is visible, not where points sit, so
        /// both change callbacks go to UpdateScale instead of rebuilding the series.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register("Viewport", typeof(TimeInterval),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(TimeInterval.Zero, ViewportPropertyChanged));
        
        private static void ViewportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).UpdateScale();
        }

        public TimeInterval Viewport
        {
            get { return (TimeInterval)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        public static readonly DependencyProperty TimelineProperty = DependencyProperty.Register("Timeline", typeof(TimeInterval),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(TimeInterval.Zero, TimelinePropertyChanged));

        private static void TimelinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).UpdateScale();
        }

        public TimeInterval Timeline
        {
            get { return (TimeInterval)GetValue(TimelineProperty); }
            set { SetValue(TimelineProperty, value); }
        }

        /// <summary>
        /// Frequency, Offset and DataAlignment each feed the x coordinate of every point, so a
        /// change to any of them rebuilds the whole series.
        /// </summary>
        public static readonly DependencyProperty FrequencyProperty = DependencyProperty.Register("Frequency", typeof(double),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(0.0, OnFrequencyChanged));

        private static void OnFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).UpdatePlot();
        }

        public double Frequency
        {
            get { return (double)GetValue(FrequencyProperty); }
            set { SetValue(FrequencyProperty, value); }
        }

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(TimeSpan),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(TimeSpan.Zero, OnOffsetChanged));

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).UpdatePlot();
        }

        public TimeSpan Offset
        {
            get { return (TimeSpan)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public static readonly DependencyProperty DataPointsProperty = DependencyProperty.Register("DataPoints", typeof(IList),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(default(IList), OnDataPointsChanged));

        private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).OnDataPointsChanged((IList)e.OldValue, (IList)e.NewValue);
        }

        /// <summary>
        /// Unhooks the handler from the previous list so that list stops feeding this control. Only
        /// a list that raises change notifications is hooked and loaded here; for a plain IList or
        /// null the series is left as it is until UpdatePlot runs.
        /// </summary>
        private void OnDataPointsChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldInotify) oldInotify.CollectionChanged -= OnDataCollectionChanged;
            if (newValue is INotifyCollectionChanged newInotify)
            {
                newInotify.CollectionChanged += OnDataCollectionChanged;
                // Drops the points of the previous list before loading the new list in full.
                _series.ClearPoints();
                AddPoints(newValue);
            }
        }

        public IList DataPoints
        {
            get { return (IList)GetValue(DataPointsProperty); }
            set { SetValue(DataPointsProperty, value); }
        }

        public static readonly DependencyProperty DataAlignmentProperty = DependencyProperty.Register("DataAlignment", typeof(DataAlignment),
            typeof(LineSeriesOverviewPlot), new PropertyMetadata(DataAlignment.Center, OnDataAlignmentChanged));

        private static void OnDataAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineSeriesOverviewPlot)d).UpdatePlot();
        }

        public DataAlignment DataAlignment
        {
            get { return (DataAlignment)GetValue(DataAlignmentProperty); }
            set { SetValue(DataAlignmentProperty, value); }
        }

        public LineSeriesOverviewPlot()
        {
            InitializeComponent();

            // The hidden axes and zero border leave only the line visible, and the 5-unit top and
            // bottom padding keeps peaks off the edges.
            _model = new PlotModel
            {
                PlotType = PlotType.XY,

                Padding = new OxyThickness(0, 5, 0, 5),
                PlotAreaBorderThickness = new OxyThickness(0)
            };

            _xAxis = new LinearAxis
            {
                Position = AxisPosition.Top,
                IsAxisVisible = false
            };
            _model.Axes.Add(_xAxis);

            _yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                IsAxisVisible = false
            };
            _model.Axes.Add(_yAxis);

            _model.Series.Clear();
            // MinimumSegmentLength 4 lets OxyPlot merge line segments shorter than 4 screen units,
            // which cuts drawing work for dense data.
            _series = new CustomLineSeries
            {
                StrokeThickness = 1,
                MarkerSize = 0,
                MinimumSegmentLength = 4
            };
            _model.Series.Add(_series);

            oplotview.Model = _model;
        }

        private void UpdatePlot()
        {
            // Does nothing until both a list and a non-zero Timeline are set; after that it clears
            // and re-adds every point from DataPoints.
            if (DataPoints == null) return;
            if (Timeline == TimeInterval.Zero) return;
            if (_model == null) return;
            _series.ClearPoints();
            AddPoints(DataPoints);
        }

        private void AddPoints(IList items)
        {
            double frequency = Frequency;
            double offset = Offset.TotalSeconds;
            // Sets how many samples go into each point: about one point per millisecond of
            // samples, truncated, with a minimum of 1. At 44100 Hz, 44.1 truncates to 44, and any
            // frequency below 2000 Hz gives 1.
            int count = (int)Math.Max(1, frequency * 0.001);  //Speed optimization
            CustomLineSeries series = _series;
            // Points are added between BeginAddPoints and EndAddPoints, and the plot is redrawn
            // with updated data afterwards.
            series.BeginAddPoints();
            foreach (object item in items)
            {
                double tSave;
                switch (item)
                {
                    case float[] val:
                        // x is the series' AggregatedPointCount divided by Frequency, plus Offset.
                        // At 100 Hz with AggregatedPointCount 250 and a 2 s offset, x = 2.5 + 2 =
                        // 4.5 s. An empty array makes Max throw.
                        tSave = series.AggregatedPointCount / frequency + offset;
                        series.AddPointWithMaxAggregation(new DataPoint(tSave, val.Max()), count);
                        continue;
                    case TimeCoded<float[]> timeCoded:
                        // Time-coded samples skip aggregation and use the time chosen by
                        // DataAlignment directly as x.
                        series.Points.Add(new DataPoint(AlignSampleTime(timeCoded), timeCoded.Value.Max()));
                        continue;
                    default:
                        // Any other element type throws ArgumentException.
                        throw new ArgumentException();
                }
            }
            series.EndAddPoints();
            oplotview.InvalidatePlot(true);
        }

        /// <summary>
        /// Picks which part of the sample's time span becomes x: Begin, Center or End. An undefined
        /// enum value throws.
        /// </summary>
        private double AlignSampleTime<T>(TimeCoded<T> t)
        {
            switch (DataAlignment)
            {
                case DataAlignment.Begin:
                    return t.Begin;
                case DataAlignment.Center:
                    return t.Center;
                case DataAlignment.End:
                    return t.End;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handles only appends and full resets. Added items are appended without touching
            // existing points, and a reset reloads the whole current DataPoints list. Removals,
            // replacements and moves throw ArgumentOutOfRangeException.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddPoints(e.NewItems);
                    return;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    throw new ArgumentOutOfRangeException();
                case NotifyCollectionChangedAction.Reset:
                    _series.Points.Clear();
                    AddPoints(DataPoints);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateScale()
        {
            if (_xAxis != null)
            {
                // Widens the timeline by half the viewport length on each side, in seconds: for a
                // timeline of 0 to 60 s and a 10 s viewport, the axis shows -5 to 65 s. A
                // zero-length viewport or no data leaves the axis unchanged.
                if (Viewport.Length != TimeSpan.Zero && DataPoints != null)
                {
                    var viewBegin = -Viewport.Length / 2 + Timeline.Begin;
                    var viewEnd = Viewport.Length / 2 + Timeline.End;
                    if (_renderViewBegin != viewBegin || _renderViewEnd != viewEnd)
                    {
                        _renderViewBegin = viewBegin;
                        _renderViewEnd = viewEnd;
                        _xAxis.Zoom(viewBegin.TotalSeconds, viewEnd.TotalSeconds);
                        // Passing false redraws without reprocessing series data, since only the
                        // axis range changed.
                        oplotview.InvalidatePlot(false);
                    }
                }
            }
        }
    }
}
