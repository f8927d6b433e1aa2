/*
 * Draws each sample as stacked bands, one CustomAreaSeries per component. Each band runs from the
 * running sum of absolute values before the component to the sum after it. Values are normalized
 * so that the tallest stack seen so far reaches 1. When a new sample's total exceeds that maximum,
 * every stored point is rescaled to keep all bands on one scale.
 */
using Brirotra;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// Interaction logic for StackedAreaPlot.xaml
    /// </summary>
    internal partial class StackedAreaPlot : SeriesPlotBase
    {
        /// <summary>
        /// Largest stack total seen so far; it stays 0 until a sample with a nonzero total arrives.
        /// </summary>
        private double _maxValue;

        public StackedAreaPlot()
        {
            InitializeComponent();
            SetupPlot();
            ClearAllSeriesPoints();
        }

        protected override void AddPoints(System.Collections.IList items)
        {
            var i = 0;
            foreach (var item in items)
            {
                double time;
                float[] sample;
                switch (item)
                {
                    case float[] e:
                        // The index starts at 0 on each call, so a list of raw arrays is placed as
                        // if it begins at the track offset.
                        time = Offset.TotalSeconds + i / Frequency;
                        sample = e;
                        break;
                    case TimeCoded<float[]> e:
                        time = AlignSampleTime(e);
                        sample = e.Value;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                var y = 0.0;
                // Example: sample [1, -2] gives band 0 from 0 to 1 and band 1 from 1 to 3, since
                // absolute values are stacked.
                for (var j = 0; j < Shape; ++j)
                {
                    var rescale = _maxValue > 0 ? 1 / _maxValue : 1;
                    var series = (CustomAreaSeries)_plotModel.Series[j];
                    var value = y + Math.Abs(sample[j]);
                    series.Points.Add(new DataPoint(time, value * rescale));
                    series.Points2.Add(new DataPoint(time, y * rescale));
                    y = value;
                }
                // Points for this sample are already stored, so the rescale reaches them too.
                // Example: max 2 and total 3 store the top at 1.5, then scale by 2/3 to 1.0. A
                // first sample of total 3 is stored raw and scaled by 1/3.
                if (y > _maxValue)
                {
                    var rescale = _maxValue > 0 ? _maxValue / y : 1 / y;
                    _maxValue = y;
                    RescalePlot(rescale);
                }
                ++i;
            }

            PlotView.InvalidatePlot(updateData: true);
        }

        protected override void ClearPoints()
        {
            ClearAllSeriesPoints();
        }

        /// <summary>
        /// Series are rebuilt rather than reused. Their outlines are transparent, so only the fill
        /// from LineColors is visible.
        /// </summary>
        protected override void EnsureSeriesCount(int count)
        {
            _plotModel.Series.Clear();
            for (var i = 0; i < count; ++i)
            {
                var areaSeries = new CustomAreaSeries()
                {
                    Color2 = OxyColors.Transparent,
                    Color = OxyColors.Transparent,
                };
                _plotModel.Series.Add(areaSeries);
            }
        }

        /// <summary>
        /// Supplies the view element declared in the XAML.
        /// </summary>
        protected override OxyPlot.SkiaSharp.Wpf.PlotView PlotView => oplotview;

        /// <summary>
        /// The new point arrays are built before clearing, because the Select reads the lists that
        /// are about to be cleared.
        /// </summary>
        private void RescalePlot(double scalingFactor)
        {
            foreach (CustomAreaSeries series in _plotModel.Series)
            {
                var points1New = series.Points.Select(p => new DataPoint(p.X, p.Y * scalingFactor)).ToArray();
                var points2New = series.Points2.Select(p => new DataPoint(p.X, p.Y * scalingFactor)).ToArray();

                series.Points.Clear();
                series.Points2.Clear();

                series.Points.AddRange(points1New);
                series.Points2.AddRange(points2New);
            }
        }
    }
}
