// Stand-in for OxyPlot.Wpf.PlotView (OxyPlot.Wpf package).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/>.
    /// </summary>
    public class PlotView : PlotViewBase
    {
    }
}
