/*
 * One-way binding converter that maps a DataChartType to one of three DataTemplates, which are set
 * as properties, usually from XAML. LinePlot returns LineSeries, Heatmap returns HeatmapSeries,
 * and Stacked returns StackedSeries. Converting back from a template to a chart type is not
 * supported and throws.
 */
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using System;
using System.Windows;
using System.Windows.Data;

namespace MiveLia.Modules.DataTrack.Views.Tracks
{
    internal class ChartTypeTemplateConverter : IValueConverter
    {
        public DataTemplate LineSeries { get; set; }
        public DataTemplate HeatmapSeries { get; set; }
        public DataTemplate StackedSeries { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DataChartType chartType)
            {
                switch (chartType)
                {
                    case DataChartType.LinePlot:
                        return LineSeries;
                    case DataChartType.Heatmap:
                        return HeatmapSeries;
                    case DataChartType.Stacked:
                        return StackedSeries;
                }
            }

            // Reached for null, for a value that is not a DataChartType, and for any enum value
            // without a case, so no template is applied.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
