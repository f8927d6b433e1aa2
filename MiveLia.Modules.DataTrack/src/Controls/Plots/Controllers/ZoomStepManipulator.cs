/*
 * Applies one zoom step to the bottom X axis, centred on the data value under the pointer. The
 * scale is 1 + Step, with the step tripled under FineControl, and it never goes below 0.1. After
 * zooming, the plot redraws without an update of its data.
 */
using System.Linq;
using OxyPlot;

namespace MiveLia.Modules.DataTrack.Controls.Plots.Controllers
{
    /// <summary>
    /// A manipulator that zooms.
    /// </summary>
    internal class ZoomStepManipulator : ManipulatorBase<OxyMouseEventArgs>
    {
        private readonly IPlotView _plotView;

        public ZoomStepManipulator(IPlotView plotView)
            : base(plotView)
        {
            _plotView = plotView;
        }

        /// <summary>
        /// Gets or sets a value indicating whether fine controlling ( step * 3 ) will be applied.
        /// </summary>
        public bool FineControl { get; set; }

        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        public double Step { get; set; }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);

            // No bottom axis, or one that cannot zoom, makes this a no-op; more than one bottom
            // axis throws.
            var xaxis = _plotView.ActualModel.Axes.SingleOrDefault(x => x.Position == OxyPlot.Axes.AxisPosition.Bottom);

            if (xaxis == null || !xaxis.IsZoomEnabled)
            {
                return;
            }

            var dp = xaxis.InverseTransform(e.Position.X);

            var fineControlMultiplier = 3;
            var scaling = this.Step;
            if (this.FineControl)
            {
                scaling *= fineControlMultiplier;
            }

            // Example: a step of 0.12 gives 1.12 (zoom in), -0.12 gives 0.88, and -1.5 would give
            // -0.5, clamped to 0.1.
            scaling = 1 + scaling;
            if (scaling < 0.1)
            {
                scaling = 0.1;
            }

            xaxis.ZoomAt(scaling, dp);
            _plotView.InvalidatePlot(updateData: false);

            e.Handled = true;
        }
    }
}
