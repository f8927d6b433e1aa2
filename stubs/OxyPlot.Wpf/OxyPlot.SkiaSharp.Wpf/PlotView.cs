// Stand-in for OxyPlot.SkiaSharp.Wpf.PlotView (OxyPlot.SkiaSharp.Wpf package).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/skiawpf", "OxyPlot.SkiaSharp.Wpf")]

namespace OxyPlot.SkiaSharp.Wpf
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/>.
    /// </summary>
    public class PlotView : OxyPlot.Wpf.PlotViewBase
    {
    }
}
