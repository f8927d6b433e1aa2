using OxyPlot.Axes;
using OxyPlot.Series;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    /// <summary>
    /// A heat map whose colour axis also spans the value range given by <see cref="SetDataMinMax"/>,
    /// which the plot keeps up to date as data is appended.
    /// </summary>
    internal class CustomHeatMapSeries : HeatMapSeries
    {
        private double? _dataMin;
        private double? _dataMax;

        public void SetDataMinMax(double min, double max)
        {
            _dataMin = min;
            _dataMax = max;
        }

        protected override void UpdateAxisMaxMin()
        {
            base.UpdateAxisMaxMin();
            if (ColorAxis is Axis colorAxis && _dataMin is { } min && _dataMax is { } max)
            {
                colorAxis.Include(min);
                colorAxis.Include(max);
            }
        }
    }
}
