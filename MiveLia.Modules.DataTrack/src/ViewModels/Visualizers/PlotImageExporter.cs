using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MiveLia.Modules.DataTrack.Controls;
using MiveLia.Modules.DataTrack.Controls.Plots;
using MiveLia.Modules.Timeline.Api;
using Brirotra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.SkiaSharp;
using OxyPlot.Wpf;
using Bitmap = System.Drawing.Bitmap;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LinearColorAxis = OxyPlot.Axes.LinearColorAxis;
using LinearGradientBrush = System.Windows.Media.LinearGradientBrush;
using PlotModel = OxyPlot.PlotModel;
using PngExporter = OxyPlot.SkiaSharp.PngExporter;

namespace MiveLia.Modules.DataTrack.ViewModels.Visualizers;

/// <summary>
/// Renders time based plots to <see cref="Bitmap"/> images.
/// </summary>
[SuppressMessage("ReSharper", "AccessToDisposedClosure")]
internal class PlotImageExporter
{
    /// <summary>
    /// Both axes count in seconds. For example, a range from 00:01:00 to 00:03:00 gives an X axis
    /// from 60 to 180.
    /// </summary>
    private static PlotModel CreatePlotModel(string title, TimeInterval range)
    {
        PlotModel plot = new() { PlotType = PlotType.XY, Title = title };

        // X time axis.
        ClippedTimeSpanAxis xAxis = new()
        {
            Position = AxisPosition.Bottom,
            MaximumRange = 1e11,
            Title = "Time",
            Minimum = range.Begin.TotalSeconds,
            Maximum = range.End.TotalSeconds
        };
        plot.Axes.Add(xAxis);

        // Y axis.
        LinearAxis yAxis = new() { Position = AxisPosition.Left, Title = "Features" };
        plot.Axes.Add(yAxis);

        return plot;
    }

    public static Bitmap CreateHeatmapImage(string title, bool interpolate, int width, int height, TimeInterval range, IList items, int featureCount, LinearGradientBrush? colors)
    {
        PlotModel plot = CreatePlotModel(title, range);

        // Color axis.
        const int COLORS = 256;
        LinearColorAxis colorAxis = new();
        // An empty gradient has no stops to sample, so it falls back to the 256-colour Jet
        // palette, just as a null brush does.
        if (colors is not null && colors.GradientStops.Any())
            colorAxis.Palette = OxyPlotColorHelper.CreateOxyPaletteFromGradientBrush(colors, COLORS);
        else
            colorAxis.Palette = OxyPalettes.Jet(COLORS); // default
        plot.Axes.Add(colorAxis);

        // Compute features.
        double[,] data = new double[items.Count, featureCount];
        for (int i = 0; i < items.Count; i++)
        {
            for (int j = 0; j < featureCount; j++)
            {
                // Every item must hold at least featureCount values. Any other item type aborts
                // the whole image.
                data[i, j] = items[i] switch
                {
                    TimeCoded<float[]> tc => tc.Value[j],
                    float[] p             => p[j],
                    _                     => throw new NotSupportedException()
                };
            }
        }

        // Heat map.
        CustomHeatMapSeries heatMap = new()
        {
            X0 = range.Begin.TotalSeconds,
            X1 = range.End.TotalSeconds,
            Y0 = 0,
            Y1 = featureCount,
            Interpolate = interpolate,
            Data = data
        };
        plot.Series.Add(heatMap);

        return CreateBitmap(plot, width, height);
    }

    /// <param name="items">Either <see cref="TimeCoded{T}"/> with inner type <c>float[]</c>, or type <c>float[]</c>.</param>
    /// <param name="offset">Offset of the data.</param>
    /// <param name="frequency">Frequency of the data, 0 if data doesn't have timestamps (<see cref="TimeCoded{T}"/>).</param>
    public static Bitmap CreateLinePlotImage(string title, int width, int height, TimeInterval range, IList items, int featureCount, int lineThickness, DataAlignment dataAlignment, IList<Color> colors, IList<string>? featureNames, TimeSpan offset = default, double frequency = 0.0d)
    {
        PlotModel plot = CreatePlotModel(title, range);

        // Add a line series for each feature.
        for (int i = 0; i < featureCount; i++)
        {
            // When featureNames is given, it must have at least featureCount entries, and so must
            // colors.
            CustomLineSeries lineSeries = new()
            {
                StrokeThickness = lineThickness,
                MarkerSize = 0,
                MarkerType = MarkerType.None,
                Title = featureNames is not null? featureNames[i] : $"Series {i + 1}",
                Decimator = Decimator.Decimate,
                LineStyle = LineStyle.Solid,
                Color = colors[i].ToOxyColor()
            };
            plot.Series.Add(lineSeries);

            // For plain arrays, X comes from the number of points already added, so those items
            // are taken as evenly spaced from offset.
            for (int j = 0; j < items.Count; j++)
            {
                switch (items[j])
                {
                    case float[] p:
                    {
                        // For example, offset 2 s and frequency 10 put the fourth sample (Count 3)
                        // at 2.3 s.
                        double x = offset.TotalSeconds + lineSeries.Points.Count / frequency;
                        lineSeries.Points.Add(new DataPoint(x, p[i]));
                        break;
                    }
                    case TimeCoded<float[]> tc:
                    {
                        // Timestamped items sit at the chosen edge or the centre of their
                        // interval. Offset and frequency are not used for them.
                        double x = dataAlignment switch
                        {
                            DataAlignment.Begin  => tc.Begin,
                            DataAlignment.Center => tc.Center,
                            DataAlignment.End    => tc.End,
                            _                     => throw new ArgumentOutOfRangeException()
                        };
                    
                        lineSeries.Points.Add(new DataPoint(x, tc.Value[i]));
                        break;
                    }
                    default:
                        throw new ArgumentException();
                }
            }
        }

        return CreateBitmap(plot, width, height);
    }

    public static Bitmap CreateStackedPlotImage(string title, int width, int height, TimeInterval range, IList items, int featureCount, DataAlignment dataAlignment, IList<Color> colors, IList<string>? featureNames, TimeSpan offset = default, double frequency = 0.0d)
    {
        PlotModel plot = CreatePlotModel(title, range);

        // For each feature, add an AreaSeries to the plot.
        double[] temp = new double[items.Count];
        for (int feature = 0; feature < featureCount; feature++)
        {
            CustomAreaSeries areaSeries = new()
            {
                Color2 = OxyColors.Transparent,
                Title = featureNames is not null? featureNames[feature] : $"Series {feature + 1}",
                Color = colors[feature].ToOxyColor()
            };
            plot.Series.Add(areaSeries);

            // Each band runs from the previous feature's top (Points2) up to the new running sum
            // (Points). For example, values 2 then 3 at one step give bands 0..2 and 2..5. Reading
            // the previous series by index relies on every series having one point per item.
            for (int j = 0; j < items.Count; j++)
            {
                double x;
                float[]? p = items[j] as float[];
                if (p is not null)
                {
                    // For plain arrays the step is j / frequency. For example, offset 1 s,
                    // frequency 10 and j = 4 give 1.4 s.
                    x = offset.TotalSeconds + j / frequency;
                }
                else if (items[j] is TimeCoded<float[]> tc)
                {
                    x = dataAlignment switch
                    {
                        DataAlignment.Begin  => tc.Begin,
                        DataAlignment.Center => tc.Center,
                        DataAlignment.End    => tc.End,
                        _                     => throw new ArgumentOutOfRangeException()
                    };
                    p = tc.Value;
                }
                else
                    throw new NotSupportedException();

                // Sample value displaces all smaller values.
                double y = temp[j] + p[feature];

                // Lowest value is always max of features below.
                double y2 = feature > 0 ? ((AreaSeries)plot.Series[feature - 1]).Points[j].Y : 0.0d;

                // Update the sample of this time step.
                temp[j] = y;

                // Add a point for this time step to the area series.
                areaSeries.Points.Add(new DataPoint(x, y));

                // Add a point for the lower point of this time step.
                // In order to preserve signs, we have to use Points (1 series) and Points2 (the other series).
                areaSeries.Points2.Add(new DataPoint(x, y2));
            }
        }

        return CreateBitmap(plot, width, height);
    }

    /// <summary>
    /// Creates a bitmap from the specified <see cref="IPlotModel"/>.
    /// </summary>
    private static Bitmap CreateBitmap(IPlotModel plot, int width, int height)
    {
        using MemoryStream stream = new();
        new PngExporter();
        // Renders at 96 DPI.
        PngExporter.Export(plot, stream, width, height, 96);

        // NOTE must be reset to restart reading.
        stream.Seek(0, SeekOrigin.Begin);

        using System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
        return new Bitmap(image);
    }

    /// <summary>
    /// Copy an image to the clipboard as a bitmap.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public static void CopyImageToClipboard(Bitmap image)
    {
        DataObject data = new();
        // Allowing conversion lets applications that paste request other image formats.
        data.SetData(DataFormats.Bitmap, image, true);
        // Passing true keeps the data on the clipboard after the application exits.
        Clipboard.SetDataObject(data, true);
    }
}
