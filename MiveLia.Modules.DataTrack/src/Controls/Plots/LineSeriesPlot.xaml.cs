/*
 * Plots each feature of multi-feature samples as its own CustomLineSeries, with series i drawing
 * column i. EnsureSeriesCount has to bring the model to Shape series first, because AddPoints
 * casts series 0 through Shape-1 to CustomLineSeries and fills each one from every item in turn.
 * LineThickness is pushed to all line series when it changes and is given to new ones as they are
 * created.
 */
using System.Collections;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MiveLia.Modules.Timeline.Api;
using OxyPlot.Wpf;
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using Brirotra;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
  /// <summary>
  /// Interaction logic for LineSeriesPlot.xaml
  /// </summary>
  internal partial class LineSeriesPlot : SeriesPlotBase
  {
    public static readonly DependencyProperty LineThicknessProperty
      = DependencyProperty.Register("LineThickness", typeof(int), typeof(LineSeriesPlot),
        new PropertyMetadata(0, LineThicknessChanged));

    private static void LineThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((LineSeriesPlot)d).LineThicknessChanged();
    }

    public int LineThickness
    {
      get => (int)GetValue(LineThicknessProperty);
      set => SetValue(LineThicknessProperty, value);
    }

    private void LineThicknessChanged()
    {
      // Only CustomLineSeries are touched; passing false redraws without updating data.
      foreach(var ser in _plotModel.Series)
      {
        if(ser is CustomLineSeries lineSeries)
        {
          lineSeries.StrokeThickness = LineThickness;
        }
      }

      _plotModel.InvalidatePlot(false);
    }

    public LineSeriesPlot()
    {
      InitializeComponent();
      SetupPlot();
    }

    protected override void AddPoints(IList items)
    {
      var shape = Shape;
      var frequency = Frequency;
      // Minimum distance for the aggregating add, one per thousand of Frequency and never below 1:
      // Frequency 48000 gives 48, 2500 gives 2 and 500 gives 1.
      var minMarkerDist = (int)Math.Max(1,frequency * 0.001);
      for(var i = 0;i < shape;++i)
      {
        var series = (CustomLineSeries)_plotModel.Series[i];
        // BeginAddPoints and EndAddPoints bracket every addition made to one series in this batch.
        series.BeginAddPoints();
        foreach(var item in items)
        {
          switch(item)
          {
            case float[] sample:
              {
                // A raw sample's index is taken from the series' AggregatedPointCount before the
                // add, then turned into a time by AlignSampleTime.
                var x = AlignSampleTime(series.AggregatedPointCount);
                series.AddPointWithMaxAggregation(new DataPoint(x, sample[i]), minMarkerDist);
                break;
              }

            case TimeCoded<float[]> timeCoded:
              {
                // Time-coded samples carry their own time and go straight into Points, bypassing
                // aggregation.
                var x = AlignSampleTime(timeCoded);
                var y = timeCoded.Value[i];
                series.Points.Add(new DataPoint(x, y));
                break;
              }

            // Any other item type throws ArgumentException.
            default:
              throw new ArgumentException();
          }
        }

        series.EndAddPoints();
      }

      _plotModel.PlotView.InvalidatePlot();
    }

    protected override void ClearPoints()
    {
      foreach(var ser in _plotModel.Series.OfType<CustomLineSeries>())
      {
        ser.ClearPoints();
      }
    }

    protected override void EnsureSeriesCount(int count)
    {
      // Excess series are removed from the end before missing ones are appended, so the remaining
      // series keep their indices.
      while(count < _plotModel.Series.Count)
      {
        _plotModel.Series.RemoveAt(_plotModel.Series.Count - 1);
      }

      while(count > _plotModel.Series.Count)
      {
        var n = _plotModel.Series.Count;
        // Colors apply only when LineColors has exactly count entries; otherwise OxyPlot picks the
        // color. Without FeatureNames, titles count from 1, so growing from 1 to 3 series adds
        // "Series 2" and "Series 3".
        var c = LineColors?.Count() == count
                ? LineColors.ElementAtOrDefault(n)
                : default(Color?);
        var ser = new CustomLineSeries
                  {
                    StrokeThickness = LineThickness,
                    MarkerSize      = 0,
                    MarkerType      = MarkerType.None,
                    Title           = FeatureNames is null ? $"Series {n + 1}" : FeatureNames.ElementAtOrDefault(n)?.Name,
                    LineStyle       = LineStyle.Solid
                  };
        if(c != null)
        {
          ser.Color = c.Value.ToOxyColor();
        }

        _plotModel.Series.Add(ser);
      }

    }

    protected override global::OxyPlot.SkiaSharp.Wpf.PlotView PlotView
    {
      get { return oplotview; }
    }
  }
}
