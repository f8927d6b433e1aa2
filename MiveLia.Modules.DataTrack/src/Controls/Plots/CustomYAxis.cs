using OxyPlot.Axes;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// The value axis of the data plots, drawn inside the plot area above the series.
    /// </summary>
    internal class CustomYAxis : LinearAxis
    {
    }
}
