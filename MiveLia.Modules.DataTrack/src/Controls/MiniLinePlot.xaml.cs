/*
 * Draws a small line plot of the DataPoint values, using each value's position as x and the value
 * as y. The values go into one LineSeries, created in the constructor and refilled on each data
 * change. The bottom axis labels whole-number ticks with the Name of the FeatureNames entry whose
 * Index matches, and a PropertyChanged on any entry triggers a redraw. The left axis takes its
 * bounds from GlobalValueRange. Theme colours are applied at construction and, while the control
 * is loaded, on every theme change.
 */
using QuaneniaSoftware.Windows.Themes;
using Brirotra;
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Controls
{
    internal partial class MiniLinePlot : UserControl
    {
        /// <summary>
        /// Plot shown by oplotview, built once in the constructor; its axes and series are kept in
        /// the fields below.
        /// </summary>
        private PlotModel _plotModel;
        private OxyColor _foregroundColor;
        private LinearAxis _valueAxis;
        /// <summary>
        /// The only series; UpdateBarChart clears and refills its points instead of replacing it.
        /// </summary>
        private LineSeries _series;
        /// <summary>
        /// Bottom axis whose label formatter maps whole-number x positions to feature names.
        /// </summary>
        private LinearAxis _featureAxis;
        /// <summary>
        /// Values to plot, where position i becomes x = i; any new value runs UpdateBarChart.
        /// </summary>
        public static readonly DependencyProperty DataPointProperty = DependencyProperty.Register(
            "DataPoint", 
            typeof(IEnumerable<float>), 
            typeof(MiniLinePlot), 
            new PropertyMetadata(null, OnDataPointsChanged)
        );

        private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniLinePlot)d).OnDataPointsChanged((IEnumerable<float>)e.OldValue, (IEnumerable<float>)e.NewValue);
        }

        private void OnDataPointsChanged(IEnumerable<float> oldValue, IEnumerable<float> newValue) {
            UpdateBarChart();
        }

        public IEnumerable<float> DataPoint
        {
            get => (IEnumerable<float>)GetValue(DataPointProperty);
            set => SetValue(DataPointProperty, value);
        }

        public static readonly DependencyProperty FeatureNamesProperty = DependencyProperty.Register(
            "FeatureNames", 
            typeof(IEnumerable<FeatureNameEditorViewModel>), 
            typeof(MiniLinePlot),
            new PropertyMetadata(null, OnFeatureNamesChanged)
        );

        private static void OnFeatureNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniLinePlot)d).OnFeatureNamesChanged((IEnumerable<FeatureNameEditorViewModel>)e.OldValue, (IEnumerable<FeatureNameEditorViewModel>)e.NewValue);
        }
        /// <summary>
        /// Returns at once for a null new collection. Otherwise it moves the PropertyChanged
        /// handlers from the old entries to the new ones and installs a formatter that reads names
        /// when ticks are drawn.
        /// </summary>
        public void OnFeatureNamesChanged(IEnumerable<FeatureNameEditorViewModel> oldValue, IEnumerable<FeatureNameEditorViewModel> newValue) {
            if (newValue == null) {
                return;
            }

            if (oldValue != null) {
                foreach(var fnevm in oldValue) {
                    fnevm.PropertyChanged -= FeatureNameChanged;
                }
            }
            if (newValue != null) {
                foreach(var fnevm in newValue) {
                    fnevm.PropertyChanged += FeatureNameChanged;
                }
            }

            // The formatter captures newValue and looks names up on every draw, so a renamed entry
            // needs only a redraw, not a new formatter.
            _featureAxis.LabelFormatter = (double value) => {
                // Fractional ticks such as 2.5 get no label, so only positions that match a data
                // index are named.
                if (value % 1 != 0) {
                    return String.Empty;
                }
                // At tick 3 this returns the Name of the first entry with Index 3, or an empty
                // string when no entry matches or its Name is null.
                return (newValue.FirstOrDefault(x => x.Index == (int)value)?.Name) ?? String.Empty;
            };
            _plotModel.InvalidatePlot(false);
        }

        private void FeatureNameChanged(object sender, EventArgs args) {
            // Names are already read live by the formatter, so a redraw without a data update is
            // enough.
            _plotModel.InvalidatePlot(false);
        }

        public IEnumerable<FeatureNameEditorViewModel> FeatureNames {
            get => (IEnumerable<FeatureNameEditorViewModel>)GetValue(FeatureNamesProperty);
            set => SetValue(FeatureNamesProperty, value);
        }
        public static readonly DependencyProperty GlobalValueRangeProperty = DependencyProperty.Register(
            "GlobalValueRange", 
            typeof(ValueRange), 
            typeof(MiniLinePlot), 
            new PropertyMetadata(ValueRange.Zero, OnGlobalValueRangeChanged)
        );

        private static void OnGlobalValueRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniLinePlot) d).OnGlobalValueRangeChanged((ValueRange)e.OldValue, (ValueRange)e.NewValue);
        }

        /// <summary>
        /// Only the axis bounds change here; the new range shows on the next redraw.
        /// </summary>
        private void OnGlobalValueRangeChanged(ValueRange oldValue, ValueRange newValue) {
            _valueAxis.Maximum = newValue.End;
            _valueAxis.Minimum  = newValue.Begin;
        }

        public ValueRange GlobalValueRange
        {
            get => (ValueRange)GetValue(GlobalValueRangeProperty);
            set => SetValue(GlobalValueRangeProperty, value);
        }

        public MiniLinePlot()
        {
            InitializeComponent();

            // The extra left and bottom padding leaves room for the small axis labels; the
            // invariant culture fixes number formatting.
            _plotModel = new PlotModel() {
                PlotType = PlotType.XY,
                Padding = new OxyThickness(10, 0, 0, 15),
                PlotAreaBorderThickness = new OxyThickness(0),
                Culture = System.Globalization.CultureInfo.InvariantCulture,
                PlotMargins = new OxyThickness(0),
                IsLegendVisible = false
            };

            _featureAxis = new LinearAxis() {
                Position = AxisPosition.Bottom,
                TicklineColor = _foregroundColor,
                TickStyle = TickStyle.Inside,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxisTickToLabelDistance = 3,
                FontSize = 8,
            };
            _plotModel.Axes.Add(_featureAxis);

            _valueAxis = new LinearAxis() {
                Position = AxisPosition.Left,
                TicklineColor = _foregroundColor,
                TickStyle = TickStyle.Inside,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxisTickToLabelDistance = 3,
                IsAxisVisible = true,
                FontSize = 8,
            };
            _plotModel.Axes.Add(_valueAxis);

            // Applies the range the property holds during construction, which is its default;
            // later values arrive through the change callback.
            _valueAxis.Maximum = GlobalValueRange.End;
            _valueAxis.Minimum = GlobalValueRange.Begin;

            // Markers are hidden, and the decimator lets dense data render with fewer drawn
            // points.
            _series = new LineSeries() {
                StrokeThickness = 2,
                MarkerSize = 0,
                Decimator = Decimator.Decimate,
                LineStyle = OxyPlot.LineStyle.Solid,
            };
            _plotModel.Series.Add(_series);
            oplotview.Model = _plotModel;

            SetThemeColors();

            Loaded += ControlLoaded;
            Unloaded += ControlUnloaded;
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.CurrentThemeChanged -= ThemeManager_CurrentThemeChanged;
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // The static theme event is joined on load and left on unload, so an unloaded control
            // is not kept reachable through it.
            ThemeManager.CurrentThemeChanged += ThemeManager_CurrentThemeChanged;
        }

        private void ThemeManager_CurrentThemeChanged(object sender, EventArgs e)
        {
            SetThemeColors();
        }

        private void SetThemeColors()
        {
            // Dark themes get WhiteSmoke, all others black. Unlike the colours alone, the redraw
            // at the end makes the change visible at once.
            _foregroundColor = ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme) ? OxyColors.WhiteSmoke : OxyColors.Black;
            if (_plotModel != null)
            {
                _plotModel.TextColor = _foregroundColor;
                _plotModel.TitleColor = _foregroundColor;
                _plotModel.PlotAreaBorderColor = _foregroundColor;
                _plotModel.SubtitleColor = _foregroundColor;

                foreach (var axis in _plotModel.Axes)
                {
                    axis.TextColor = _foregroundColor;
                    axis.AxislineColor = _foregroundColor;
                    axis.TitleColor = _foregroundColor;
                }

                foreach(var legend in _plotModel.Legends)
                {
                    legend.TextColor = _foregroundColor;
                    legend.LegendTextColor = _foregroundColor;
                }

                _plotModel.InvalidatePlot(false);
            }
        }
        private void UpdateBarChart()
        {
            // Returns without drawing when there is no data or the control is not yet loaded.
            if (DataPoint == null || !IsLoaded)
                return; // Nothing to update

            // Points are replaced as a whole; values [0.5, 2, 1] become (0, 0.5), (1, 2), (2, 1).
            _series.Points.Clear();
            _series.Points.AddRange(DataPoint.Select((y, i) => new DataPoint((double)i, (double)y)));
            // Passing true makes the view re-read the new points before redrawing.
            oplotview.InvalidatePlot(true);
        }
    }
}
