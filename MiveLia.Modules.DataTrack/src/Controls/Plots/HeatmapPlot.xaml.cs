/*
 * Draws multi-feature samples as a heatmap along the timeline. Each incoming sample becomes a row
 * of a growing two-dimensional array with one column per feature, shown by a single
 * CustomHeatMapSeries and colored through a LinearColorAxis. SetupPlot creates the axis and the
 * initially hidden, empty series that the other methods update. AddPoints appends samples, widens
 * the value range and stretches the series between the aligned times of the first and last data
 * point. Track length and alignment changes recompute that span, while palette, Interpolate and
 * feature-name changes only update the axis, series or y-axis labels and redraw.
 */
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using Brirotra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MiveLia.Modules.Timeline.Api;
using ImaiDataAlignment = MiveLia.Modules.Timeline.Api.DataAlignment;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
  /// <summary>
  /// Interaction logic for HeatmapPlot.xaml
  /// </summary>
  internal partial class HeatmapPlot
  {
    public static readonly DependencyProperty PaletteProperty
      = DependencyProperty.Register(nameof(Palette), typeof(LinearGradientBrush),
        typeof(HeatmapPlot), new PropertyMetadata(null, PaletteChangedCallback));

    private static void PaletteChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((HeatmapPlot)d).PaletteChangedCallback();
    }

    public LinearGradientBrush Palette
    {
      get => (LinearGradientBrush)GetValue(PaletteProperty);
      set => SetValue(PaletteProperty, value);
    }

    private LinearColorAxis _cAxis;
    private CustomHeatMapSeries _heatmap;

    /// <summary>
    /// Rows are samples in arrival order and columns are the Shape features; null after
    /// ClearPoints, which makes the next AddPoints start a fresh array and a fresh value range.
    /// </summary>
    private double[,] _data;

    public static readonly DependencyProperty InterpolateProperty
      = DependencyProperty.Register(nameof(Interpolate), typeof(bool), typeof(HeatmapPlot), new PropertyMetadata(false, InterpolateChanged));

    private static void InterpolateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((HeatmapPlot)d).InterpolateChanged();
    }

    public bool Interpolate
    {
      get => (bool)GetValue(InterpolateProperty);
      set => SetValue(InterpolateProperty, value);
    }

    public HeatmapPlot()
    {
      InitializeComponent();
      SetupPlot();
    }

    protected override void SetupPlot()
    {
      base.SetupPlot();

      _cAxis = new LinearColorAxis();
      _plotModel.Axes.Add(_cAxis);

      _heatmap = new CustomHeatMapSeries
                 {
                   X0 = TrackInterval.Begin.TotalSeconds,
                   X1 = TrackInterval.End.TotalSeconds,
                   Y0 = 0,
                   Y1 = Shape,
                   Interpolate = Interpolate,
                   Data = new double[0, 0]
                 };
      _plotModel.Series.Add(_heatmap);
      // Hidden until AddPoints supplies real rows, so the empty 0x0 array is not drawn.
      _heatmap.IsVisible = false;
    }

    protected override global::OxyPlot.SkiaSharp.Wpf.PlotView PlotView
    {
      get { return oplotview; }
    }

    protected override void OnTrackLengthChanged(TimeInterval oldValue,
                                                 TimeInterval newValue)
    {
      base.OnTrackLengthChanged(oldValue,
        newValue);
      // The series is null until SetupPlot runs; with data the span follows the first and last
      // points, otherwise the new track interval.
      if(_heatmap != null)
      {
        _heatmap.X0 = DataPoints?.Count > 0 ? GetBeginTime() : newValue.Begin.TotalSeconds;
        _heatmap.X1 = DataPoints?.Count > 0 ? GetEndTime() : newValue.End.TotalSeconds;
      }

      PlotView.InvalidatePlot();
    }

    protected override void AddPoints(IList items)
    {
      if(_heatmap is null)
      {
        return;
      }

      // Each call copies the old rows into a larger array: 3 stored rows, 2 new items and Shape 4
      // give a 5x4 array whose first 12 values are the old rows, with new rows written at indices
      // 3 and 4.
      var size = _data?.GetLength(0) ?? 0;
      var newData = new double[items.Count + size, Shape];
      var min = double.MaxValue;
      var max = double.MinValue;
      // When appending, the range starts from the series' current minimum and maximum so it only
      // widens; Array.Copy copies the row-major cells in order, which keeps rows intact while
      // Shape stays the same.
      if(_data != null)
      {
        min = _heatmap.MinValue;
        max = _heatmap.MaxValue;
        Array.Copy(_data, newData, _data.Length);
      }

      foreach(var item in items)
      {
        for(var i = 0; i < Shape; ++i)
        {
          // Items must be TimeCoded<float[]> or raw float[] with at least Shape values; any other
          // type throws NotSupportedException.
          var y = item switch
                  {
                    TimeCoded<float[]> timeCoded => timeCoded.Value[i],
                    float[] floats => floats[i],
                    _ => throw new NotSupportedException()
                  };
          if(y < min)
          {
            min = y;
          }

          if(y > max)
          {
            max = y;
          }

          newData[size, i] = y;
        }

        ++size;
      }

      _data = newData;
      _heatmap.Data = newData;
      _heatmap.Y1 = Shape;
      _heatmap.Y0 = 0;
      // The x span is recomputed from the whole DataPoints list, not just the items in this batch.
      _heatmap.X0 = GetBeginTime();
      _heatmap.X1 = GetEndTime();
      _heatmap.IsVisible = true;
      _heatmap.SetDataMinMax(min, max);
      PlotView.InvalidatePlot();
    }

    /// <summary>
    /// A time-coded item with positive Duration uses its Begin, Center or End according to
    /// DataAlignment, and a raw sample uses AlignSampleTime of its index; an empty list, a
    /// zero-length time-coded item or any other type falls back to the track end.
    /// </summary>
    private double GetEndTime()
    {
      var item = DataPoints?.Count > 0
                 ? DataPoints[DataPoints.Count - 1]
                 : null;
      if(item is TimeCoded<float[]> timeCoded && timeCoded.Duration > 0)
      {
        return DataAlignment switch
               {
                 ImaiDataAlignment.Begin  => timeCoded.Begin,
                 ImaiDataAlignment.Center => timeCoded.Center,
                 ImaiDataAlignment.End    => timeCoded.End,
                 _                        => throw new ArgumentOutOfRangeException()
               };
      }

      if(item is float[])
      {
        return AlignSampleTime(DataPoints!.Count - 1);
      }

      return TrackInterval.End.TotalSeconds;
    }

    /// <summary>
    /// Mirrors GetEndTime using the first data point, sample index 0 and the track begin.
    /// </summary>
    private double GetBeginTime()
    {
      var item = DataPoints?.Count > 0 ? DataPoints[0] : null;
      if(item is TimeCoded<float[]> timeCoded && timeCoded.Duration > 0)
      {
        return DataAlignment switch
               {
                 ImaiDataAlignment.Begin  => timeCoded.Begin,
                 ImaiDataAlignment.Center => timeCoded.Center,
                 ImaiDataAlignment.End    => timeCoded.End,
                 _                        => throw new ArgumentOutOfRangeException()
               };
      }

      if(item is float[])
      {
        return AlignSampleTime(0);
      }

      return TrackInterval.Begin.TotalSeconds;
    }

    /// <summary>
    /// Only drops the stored rows; the series keeps its current Data and range until the next
    /// AddPoints replaces them.
    /// </summary>
    protected override void ClearPoints()
    {
      _data = null;
    }

    /// <summary>
    /// Nothing to do here, because the single heatmap series holds every feature as a column.
    /// </summary>
    protected override void EnsureSeriesCount(int count)
    {
    }

    protected override void OnFeatureNamesChanged(IEnumerable<FeatureNameEditorViewModel>? oldValue,
                                                  IEnumerable<FeatureNameEditorViewModel>? newValue)
    {
      // A null list returns before the base call, leaving earlier subscriptions and the label
      // formatter in place.
      if(newValue is null)
      {
        return;
      }

      base.OnFeatureNamesChanged(oldValue,
        newValue);
      // Handlers move from the old names to the new ones so that renaming a feature triggers a
      // redraw.
      if(oldValue != null)
      {
        foreach(var featureName in oldValue)
        {
          featureName.PropertyChanged -= FeatureNameChanged;
        }
      }

      if(newValue != null)
      {
        foreach(var featureName in newValue)
        {
          featureName.PropertyChanged += FeatureNameChanged;
        }
      }

      // Only whole-number ticks get the name whose Index matches: tick 2 shows the name with Index
      // 2, while tick 2.5 or an unmatched index stays blank. Passing false redraws without
      // updating the data.
      _yAxis.LabelFormatter = value =>
                              {
                                if(value % 1 != 0)
                                {
                                  return string.Empty;
                                }

                                return newValue.FirstOrDefault(x => x.Index == (int)value)?.Name ??
                                       string.Empty;
                              };
      PlotView.InvalidatePlot(false);
    }

    /// <summary>
    /// The formatter reads Name at draw time, so a redraw is enough to show a rename.
    /// </summary>
    private void FeatureNameChanged(object sender,
                                    EventArgs args)
    {
      PlotView.InvalidatePlot(false);
    }

    private void PaletteChangedCallback()
    {
      // A null palette, or one without gradient stops, leaves the axis palette unchanged.
      if(Palette?.GradientStops.Any() != true)
      {
        return;
      }

      // The gradient brush is sampled into 256 OxyPlot colors.
      const int nrPoints = 256;
      var palette = Palette != null
                    ? OxyPlotColorHelper.CreateOxyPaletteFromGradientBrush(Palette,
                      nrPoints)
                    : OxyPalettes.Jet(nrPoints);
      _cAxis.Palette = palette;
      if(_heatmap.Data != null)
      {
        PlotView.InvalidatePlot();
      }
    }

    private void InterpolateChanged()
    {
      // Only the flag changes, so the redraw skips a data update.
      _heatmap.Interpolate = Interpolate;
      PlotView.InvalidatePlot(false);
    }
    
    protected override void OnDataAlignmentChanged(ImaiDataAlignment oldValue,
                                                   ImaiDataAlignment newValue)
    {
      base.OnDataAlignmentChanged(oldValue,newValue);
      // With no points the span stays as the track interval set it.
      if(DataPoints?.Count > 0)
      {
        var begin = GetBeginTime();
        var end = GetEndTime();
        _heatmap.X0 = begin;
        _heatmap.X1 = end;
        PlotView.InvalidatePlot();
      }
    }
  }
}
