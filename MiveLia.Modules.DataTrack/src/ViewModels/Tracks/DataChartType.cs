/*
 * Chart styles a data track can use; each member's Description attribute holds its display label.
 */
using System.ComponentModel;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks
{
    public enum DataChartType
    {
        [Description("Line Plot")]
        LinePlot,
        [Description("Heatmap")]
        Heatmap,
        [Description("Stacked")]
        Stacked,
    }
}
