/*
 * Zooms to a dragged rectangle. Started captures the single bottom axis and every left axis. Delta
 * rebuilds the rectangle from the start and current points, clips it to the plot area and
 * stretches it to the full plot height when Y zoom is off. Completed hides the rectangle and zooms
 * the X axis and each Y axis to its bounds if it exceeds 10 px in both width and height.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Linq;

namespace MiveLia.Modules.DataTrack.Controls.Plots.Controllers
{
    /// <summary>
    /// A manipulator that zooms using a rectangle.
    /// </summary>
    internal class ZoomRectangleManipulator : ManipulatorBase<OxyMouseEventArgs>
    {
        private readonly IPlotView _plotView;
        private OxyRect _zoomRectangle;
        private ScreenPoint _startPosition;
        private Axis _xAxis;
        private Axis[] _yAxes;
        private bool _canZoomY;

        public ZoomRectangleManipulator(IPlotView plotView, bool canZoomY)
            : base(plotView)
        {
            _plotView = plotView;
            _canZoomY = canZoomY;
        }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            this._plotView.SetCursorType(CursorType.Default);
            this._plotView.HideZoomRectangle();

            // Both sides must exceed 10 px. With Y zoom off the height is the full plot height, so
            // only the width decides. The Y axes are then zoomed to the plot area's own edges.
            if (_zoomRectangle.Width > 10 && _zoomRectangle.Height > 10)
            {
                var x0 = _xAxis.InverseTransform(_zoomRectangle.Left);
                var x1 = _xAxis.InverseTransform(_zoomRectangle.Right);
                _xAxis.Zoom(x0, x1);

                foreach (var yAxis in _yAxes)
                {
                    var y0 = yAxis.InverseTransform(_zoomRectangle.Top);
                    var y1 = yAxis.InverseTransform(_zoomRectangle.Bottom);
                    yAxis.Zoom(y0, y1);
                }

                _plotView.InvalidatePlot(updateData: true);
            }

            // Marked handled even when the rectangle was too small to zoom.
            e.Handled = true;
        }
        /// <summary>
        /// Clips a to clip by taking the inner edge on each side.
        /// </summary>
        private OxyRect Intersect(OxyRect a, OxyRect clip)
        {
            var left = Math.Max(a.Left, clip.Left);
            var right = Math.Min(a.Right, clip.Right);
            var top = Math.Max(a.Top, clip.Top);
            var bottom = Math.Min(a.Bottom, clip.Bottom);
            return OxyRect.Create(left, top, right, bottom);
        }


        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            // Min and Abs make any drag direction work: a start at 200 and a pointer at 150 give
            // x0 = 150 and dx = 50.
            var x0 = Math.Min(_startPosition.X, e.Position.X);
            var dx = Math.Abs(_startPosition.X - e.Position.X);
            var y0 = Math.Min(_startPosition.Y, e.Position.Y);
            var dy = Math.Abs(_startPosition.Y - e.Position.Y);

            var plotRect = _plotView.ActualModel.PlotArea;

            if (!_canZoomY)
            {
                y0 = plotRect.Top;
                dy = plotRect.Height;
            }

            var rect = new OxyRect(x0, y0, dx, dy);

            // Clipping keeps the rectangle, and so the zoomed range, inside the plot area.
            _zoomRectangle = Intersect(rect, plotRect);

            this._plotView.ShowZoomRectangle(_zoomRectangle);
            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);

            // Single throws unless the model has exactly one bottom axis.
            _xAxis = _plotView.ActualModel.Axes.Single(x => x.Position == AxisPosition.Bottom);
            _yAxes = _plotView.ActualModel.Axes.Where(x => x.Position == AxisPosition.Left).ToArray();

            this._startPosition = e.Position;
            this._zoomRectangle = new OxyRect(this._startPosition.X, this._startPosition.Y, 0, 0);
            this._plotView.ShowZoomRectangle(this._zoomRectangle);
            this._plotView.SetCursorType(CursorType.ZoomRectangle);
            e.Handled = true;
        }
    }
}
