using OxyPlot.Series;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// The band of one feature in a stacked area plot, between Points2 (the features below) and Points.
    /// </summary>
    internal class CustomAreaSeries : AreaSeries
    {
    }
}
