/*
 * Draws a compact bar chart with one single-item bar series for each value in DataPoint, and
 * rebuilds or refreshes it whenever that dependency property changes. A hidden category axis holds
 * the bars. A linear value axis takes its bounds from GlobalValueRange, so several charts can
 * share one scale. Bar titles come from AxisNames by index, and fill colours come from BarColors,
 * whose item edits are followed through CollectionChanged. Text and axis colours follow the
 * current theme, and the theme event is subscribed only while the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Themes;
using Brirotra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace MiveLia.Modules.DataTrack.Controls
{
    internal partial class MiniBarChart : UserControl
    {
        /// <summary>
        /// Plot shown by the oplotview element. It is built once in the constructor and reused,
        /// while its series are replaced or updated as the data changes.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// Text and line colour that SetThemeColors picks from the current theme.
        /// </summary>
        private OxyColor _foregroundColor;
        /// <summary>
        /// Kept so the range callback can set the bounds directly without searching the plot's
        /// axes.
        /// </summary>
        private LinearAxis _valueAxis;
        /// <summary>
        /// Values to draw, one bar each; any new value runs UpdateBarChart.
        /// </summary>
        public static readonly DependencyProperty DataPointProperty = DependencyProperty.Register(
            "DataPoint", 
            typeof(IEnumerable<float>), 
            typeof(MiniBarChart), 
            new PropertyMetadata(null, OnDataPointsChanged)
        );

        private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniBarChart) d).OnDataPointsChanged((IEnumerable<float>)e.OldValue, (IEnumerable<float>)e.NewValue);
        }

        private void OnDataPointsChanged(IEnumerable<float> oldValue, IEnumerable<float> newValue) {
            UpdateBarChart();
        }

        public IEnumerable<float> DataPoint
        {
            get => (IEnumerable<float>)GetValue(DataPointProperty);
            set => SetValue(DataPointProperty, value);
        }
        /// <summary>
        /// Series titles read by index in UpdateBarChart. This property has no change callback, so
        /// new names appear only on the next data update.
        /// </summary>
        public static readonly DependencyProperty AxisNamesProperty = DependencyProperty.Register(
            "AxisNames", 
            typeof(IList<string>), 
            typeof(MiniBarChart)
        );
        public IList<string> AxisNames { 
            get => (IList<string>)GetValue(AxisNamesProperty);
            set => SetValue(AxisNamesProperty, value);
        }
        /// <summary>
        /// Shared bounds for the value axis; the default is ValueRange.Zero.
        /// </summary>
        public static readonly DependencyProperty GlobalValueRangeProperty = DependencyProperty.Register(
            "GlobalValueRange", 
            typeof(ValueRange), 
            typeof(MiniBarChart), 
            new PropertyMetadata(ValueRange.Zero, OnGlobalValueRangeChanged)
        );

        private static void OnGlobalValueRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniBarChart) d).OnGlobalValueRangeChanged((ValueRange)e.OldValue, (ValueRange)e.NewValue);
        }

        /// <summary>
        /// Only the axis bounds are set here, and the new range shows when the plot next redraws.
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

        /// <summary>
        /// Fill colour for each bar by index. The collection itself is observed, so editing its
        /// items recolours the bars just as replacing it does.
        /// </summary>
        public static readonly DependencyProperty BarColorsProperty = DependencyProperty.Register(
            "BarColors", 
            typeof(ObservableCollection<Color>),
            typeof(MiniBarChart), 
            new PropertyMetadata(null, BarColorsChanged)
        );

        public ObservableCollection<Color> BarColors { 
            get => (ObservableCollection<Color>)GetValue(BarColorsProperty);
            set => SetValue(BarColorsProperty, value); 
        }

        private static void BarColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((MiniBarChart)d).BarColorsChanged((ObservableCollection<Color>)e.OldValue, (ObservableCollection<Color>)e.NewValue);
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so only the
        /// current collection can recolour the chart, then applies the new colours at once.
        /// </summary>
        private void BarColorsChanged(ObservableCollection<Color> oldValue, ObservableCollection<Color> newValue) {
            if (oldValue != null) {
                oldValue.CollectionChanged -= OnBarColorsChanged;
            }
            if (newValue != null) {
                newValue.CollectionChanged += OnBarColorsChanged;
                ChangeBarColors(newValue);
            }
        }

        public MiniBarChart()
        {
            InitializeComponent();

            // Zero margins and border with a small bottom padding keep the chart compact. The
            // invariant culture fixes the decimal separator in value labels.
            _plotModel = new PlotModel() {
                PlotType = PlotType.XY,
                Padding = new OxyThickness(0, 0, 0, 6),
                PlotAreaBorderThickness = new OxyThickness(0),
                Culture = System.Globalization.CultureInfo.InvariantCulture,
                PlotMargins = new OxyThickness(0),
                IsLegendVisible = false,
            };
            // Hidden category axis keyed "Category", which each bar series names through YAxisKey;
            // GapWidth 0 removes the spacing between categories.
            _plotModel.Axes.Add(new CategoryAxis() {
                IsAxisVisible = false,
                Position = AxisPosition.Bottom,
                LabelField = "Label",
                Key = "Category",
                IsPanEnabled = false,
                TextColor = OxyColor.Parse("#545454"),
                IsZoomEnabled = false,
                TickStyle = TickStyle.None,
                MinimumPadding = 0.09,
                GapWidth = 0,
            });
            // Value axis keyed "Value", which each series names through XAxisKey.
            _valueAxis = new LinearAxis() {
                Position = AxisPosition.Left,
                Key = "Value",
                TicklineColor = _foregroundColor,
                TickStyle = TickStyle.Inside,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxisTickToLabelDistance = 3,
            };
            _plotModel.Axes.Add(_valueAxis);

            // Applies the range the property holds during construction, which is its default; the
            // change callback handles any later value.
            _valueAxis.Maximum = GlobalValueRange.End;
            _valueAxis.Minimum = GlobalValueRange.Begin;
            oplotview.Model = _plotModel;

            // Colours are applied once here; later theme switches arrive through the handler
            // subscribed on Loaded.
            SetThemeColors();

            Loaded += ControlLoaded;
            Unloaded += ControlUnloaded;
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Subscribing only while loaded keeps the static theme event from holding a reference
            // to a control that is no longer shown.
            ThemeManager.CurrentThemeChanged -= ThemeManager_CurrentThemeChanged;
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.CurrentThemeChanged += ThemeManager_CurrentThemeChanged;
        }

        private void ThemeManager_CurrentThemeChanged(object sender, EventArgs e)
        {
            SetThemeColors();
        }

        private void SetThemeColors()
        {
            // Dark themes get WhiteSmoke and all other themes get black; the same colour goes to
            // the plot, to every axis and to every legend.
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
            }
        }
        private void UpdateBarChart()
        {
            // Returns without drawing when there is no data or the control is not yet loaded.
            if (DataPoint == null || !IsLoaded)
                return; // Nothing to update

            // Each value becomes a BarItem rounded to four decimals, so 0.123456 becomes 0.1235,
            // with -1 passed as the category index; the lambda's index argument is unused.
            var updatedBars = DataPoint.Select((x,i) => new BarItem(Math.Round(x, 4), -1)).ToList();
            // If series count is different from datapoints, reset plotmodel completely
            if (updatedBars.Count != _plotModel.Series.Count) {
                // A different count means bars were added or removed, so every series is rebuilt
                // instead of being matched by index.
                _plotModel.Series.Clear();

                for (var i = 0; i < updatedBars.Count; i++) {
                    // Each value gets its own series holding a single item, so each bar can carry
                    // its own title and colour. Labels use two decimals only when there are fewer
                    // than five bars. FillColor falls back to Automatic only when BarColors is
                    // null; a shorter list yields a default Color for the missing indexes.
                    _plotModel.Series.Add(new BarSeries() {
                        ItemsSource = new BarItem[] { updatedBars.ElementAt(i) },
                        XAxisKey = "Value",
                        YAxisKey = "Category",
                        BarWidth = 0.01,
                        Title = AxisNames?.ElementAtOrDefault(i),
                        LabelPlacement = LabelPlacement.Outside,
                        LabelFormatString = (updatedBars.Count < 5 ? "{0:.00}" : null),
                        FillColor = BarColors?.ElementAtOrDefault(i).ToOxyColor() ?? OxyColors.Automatic,
                    });
                }
            } else {
                // if series count is the same as datapoints, just update the values.
                for (var i = 0; i < updatedBars.Count; i++) {
                    // When the count is unchanged, series are reused in order and only their title
                    // and single item are replaced, so colours set earlier stay.
                    var series = ((BarSeries) _plotModel.Series[i]);
                    series.Title = AxisNames?.ElementAtOrDefault(i);
                    series.ItemsSource = new BarItem[] { updatedBars.ElementAt(i) };
                }
            }

            // Passing true makes the view re-read the series data before redrawing.
            oplotview.InvalidatePlot(true);
        }

        private void ChangeBarColors(IList<Color> newValue)
        {
            // Colours are applied only when there is exactly one per series; a mismatched list is
            // skipped here, and a later rebuild in UpdateBarChart reads BarColors again.
            if (newValue.Count != _plotModel.Series.Count) {
                return;
            }

            for (var i = 0; i < _plotModel.Series.Count; ++i) {
                ((BarSeries) _plotModel.Series[i]).FillColor = newValue.ElementAt(i).ToOxyColor();
            }

            // Passing false redraws without re-reading data, since only fill colours changed.
            _plotModel.InvalidatePlot(false);
        }

        private void OnBarColorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or replace in the observed collection reapplies the whole current
            // list.
            ChangeBarColors(BarColors);
        }
    }
}
