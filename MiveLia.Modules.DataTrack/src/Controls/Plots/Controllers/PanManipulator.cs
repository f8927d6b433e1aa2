/*
 * Pans the plot while the mouse is dragged. Started records the start point, saves the current
 * cursor and shows the pan cursor. Delta pans each axis by the move since the previous event,
 * skipping left axes unless Y panning is allowed. Completed restores the cursor and marks the
 * event handled only if the pointer moved more than 2 px, so a click without a real drag is left
 * unhandled.
 */
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Axes;

namespace MiveLia.Modules.DataTrack.Controls.Plots.Controllers
{
    /// <summary>
    /// A manipulator that pans.
    /// </summary>
    internal class PanManipulator : ManipulatorBase<OxyMouseEventArgs>
    {
        private readonly IPlotView _plotView;
        private bool _canPanY;
        private ScreenPoint _previousPosition;
        private ScreenPoint _startPosition;
        private Cursor _cursor;

        public PanManipulator(IPlotView plotView, bool canPanY)
            : base(plotView)
        {
            _canPanY = canPanY;
            this._plotView = plotView;
        }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            ((System.Windows.FrameworkElement)_plotView).Cursor = _cursor;
            // A 2 px threshold separates a real drag from a simple click.
            if (_startPosition.DistanceTo(_previousPosition) > 2)
            {
                e.Handled = true;
            }
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            foreach (var axis in _plotView.ActualModel.Axes)
            {
                // Left-positioned axes are the ones treated as Y here.
                if (!_canPanY && axis.Position == AxisPosition.Left) continue;

                axis.Pan(_previousPosition, e.Position);
                e.Handled = true;
            }
            
            _plotView.InvalidatePlot(false);
            // Updating the previous position makes each pan incremental rather than relative to
            // the start.
            _previousPosition = e.Position;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);
            _previousPosition = e.Position;
            _startPosition = e.Position;
            // The cast assumes the view is a WPF FrameworkElement.
            _cursor = ((System.Windows.FrameworkElement)_plotView).Cursor;
            View.SetCursorType(OxyPlot.CursorType.Pan);
        }
    }
}
