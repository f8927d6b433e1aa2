/*
 * Base for plots drawn as OxyPlot series. It adds a bindable LineColors collection, applied to the
 * series by index whenever the collection is replaced or edited. When frequency, offset or data
 * alignment changes, it clears every series and replays DataPoints through the derived class's
 * AddPoints. That way existing data is redrawn at its new time positions.
 */
using MiveLia.Modules.Timeline.Api;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Media;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    internal abstract class SeriesPlotBase : PlotBase
    {
        /// <summary>
        /// Replacing the collection runs LineColorsChanged, which moves the change subscription to
        /// the new collection.
        /// </summary>
        public static readonly DependencyProperty LineColorsProperty =
        DependencyProperty.Register(nameof(LineColors), typeof(ObservableCollection<Color>),
            typeof(SeriesPlotBase), new PropertyMetadata(null, LineColorsChanged));

        public ObservableCollection<Color> LineColors
        {
            get => (ObservableCollection<Color>)GetValue(LineColorsProperty);
            set => SetValue(LineColorsProperty, value);
        }

        protected SeriesPlotBase()
        {

        }

        private static void LineColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((SeriesPlotBase)d).LineColorsChanged((ObservableCollection<Color>)e.OldValue, (ObservableCollection<Color>)e.NewValue);

        /// <summary>
        /// Unsubscribing first keeps later edits to a replaced collection from recoloring this
        /// plot. A null new value leaves the current colors as they are.
        /// </summary>
        protected void LineColorsChanged(ObservableCollection<Color> oldValue, ObservableCollection<Color> newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= OnLineColorsChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += OnLineColorsChanged;
                ChangeLineColors(newValue);
            }
        }
        private void OnLineColorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChangeLineColors(LineColors);
        }

        /// <summary>
        /// Colors apply only when their count equals the series count; 2 colors for 3 series
        /// changes nothing. Area series get their Fill set and line series their Color; other
        /// series types are left alone.
        /// </summary>
        private void ChangeLineColors(IList<Color> newValue)
        {
            if (newValue.Count != _plotModel.Series.Count)
                return;
            for (var i = 0; i < _plotModel.Series.Count; ++i)
            {
                switch (_plotModel.Series[i])
                {
                    case CustomAreaSeries s:
                        s.Fill = newValue[i].ToOxyColor();
                        break;
                    case CustomLineSeries s:
                        s.Color = newValue.ElementAt(i).ToOxyColor();
                        break;
                }
            }
            _plotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Area series keep separate upper and lower boundaries, so both point lists are cleared.
        /// </summary>
        protected void ClearAllSeriesPoints()
        {
            foreach (var i in _plotModel.Series)
            {
                switch (i)
                {
                    case CustomAreaSeries s:
                        s.Points.Clear();
                        s.Points2.Clear();
                        break;
                    case CustomLineSeries s:
                        s.ClearPoints();
                        break;
                    case DataPointSeries s:
                        s.Points.Clear();
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void OnFrequencyChanged(double oldValue, double newValue)
        {
            base.OnFrequencyChanged(oldValue, newValue);
            // Frequency must be positive because derived AddPoints implementations divide by it to
            // place raw samples in time.
            if (DataPoints?.Count > 0 && Frequency > 0)
            {
                // No need to convert DataPoints to application time, 
                // since they are updated from repository also in the old frequency.
                ClearAllSeriesPoints();
                AddPoints(DataPoints);
            }

        }
        protected override void OnOffsetChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            base.OnOffsetChanged(oldValue, newValue);
            if (DataPoints?.Count > 0 && Frequency > 0)
            {
                // No need to convert DataPoints to application time, 
                // since they are updated from repository also in the old offset.
                ClearAllSeriesPoints();
                AddPoints(DataPoints);
            }
        }
        protected override void OnDataAlignmentChanged(DataAlignment oldValue, DataAlignment newValue)
        {
            base.OnDataAlignmentChanged(oldValue, newValue);

            // Unlike the frequency and offset handlers, this one rebuilds without checking
            // Frequency.
            if (this.DataPoints?.Count > 0)
            {
                // No need to convert DataPoints to application time, 
                // since they are updated from repository also in the old offset/frequency.
                this.ClearAllSeriesPoints();
                this.AddPoints(this.DataPoints);
            }
        }
    }
}
