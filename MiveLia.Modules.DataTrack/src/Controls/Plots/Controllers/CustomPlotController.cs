/*
 * Maps mouse and keyboard input on a plot to OxyPlot commands. Middle-drag zooms to a rectangle,
 * right-drag pans, left-click tracks, the wheel and XButtons zoom the X axis, and keys zoom or
 * reset. The drag lambdas read CanZoomY and CanPanY each time a drag begins, because the
 * manipulators copy the flag at construction. Changing a flag therefore affects the next drag
 * only.
 */
using OxyPlot;

namespace MiveLia.Modules.DataTrack.Controls.Plots.Controllers
{
    internal class CustomPlotController : ControllerBase, IPlotController
    {
        public CustomPlotController()
        {
            // Middle click rectangle zoom
            var zoom = new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
                controller.AddMouseManipulator(view, new ZoomRectangleManipulator(view, CanZoomY), args));

            // Right click pan
            var pan = new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
                           controller.AddMouseManipulator(view, new PanManipulator(view, CanPanY), args));

            // Mouse wheel zoom (X)
            var zoomWheelRelative = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                (view, controller, args) => HandleZoomByWheel(view, args));

            // Ctrl + mouse wheel fine zoom (X)
            var zoomWheelFineRelative = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                (view, controller, args) => HandleZoomByWheel(view, args, 0.1));

            this.BindMouseDown(OxyMouseButton.Middle, zoom);

            // Reset view
            this.BindKeyDown(OxyKey.Home, PlotCommands.Reset);

            this.BindMouseDown(OxyMouseButton.Right, pan);

            // Plain left click uses the snapping tracker; Ctrl and Shift select the free tracker
            // and the points-only tracker.
            this.BindMouseDown(OxyMouseButton.Left, PlotCommands.SnapTrack);
            this.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control, PlotCommands.Track);
            this.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Shift, PlotCommands.PointsOnlyTrack);

            // The side mouse buttons zoom in or out about the clicked point.
            this.BindMouseDown(OxyMouseButton.XButton1, PlotCommands.ZoomInAt);
            this.BindMouseDown(OxyMouseButton.XButton2, PlotCommands.ZoomOutAt);
            this.BindMouseWheel(zoomWheelRelative);
            // Ctrl+wheel combines a 0.1 factor with FineControl's tripling: a delta of 120 gives a
            // step of 0.036 instead of 0.12.
            this.BindMouseWheel(OxyModifierKeys.Control, zoomWheelFineRelative);

            // Default zoom buttons
            this.BindKeyDown(OxyKey.Add, PlotCommands.ZoomIn);
            this.BindKeyDown(OxyKey.Subtract, PlotCommands.ZoomOut);

            this.BindKeyDown(OxyKey.PageUp, PlotCommands.ZoomIn);
            this.BindKeyDown(OxyKey.PageDown, PlotCommands.ZoomOut);

            // With Ctrl held, the same zoom keys switch to the fine zoom variants.
            this.BindKeyDown(OxyKey.Add, OxyModifierKeys.Control, PlotCommands.ZoomInFine);
            this.BindKeyDown(OxyKey.Subtract, OxyModifierKeys.Control, PlotCommands.ZoomOutFine);

            this.BindKeyDown(OxyKey.PageUp, OxyModifierKeys.Control, PlotCommands.ZoomInFine);
            this.BindKeyDown(OxyKey.PageDown, OxyModifierKeys.Control, PlotCommands.ZoomOutFine);
        }

        /// <summary>
        /// When false, right-drag pans only non-left axes, so the Y range stays fixed.
        /// </summary>
        public bool CanPanY { get; set; }

        /// <summary>
        /// When false, the zoom rectangle always spans the full plot height.
        /// </summary>
        public bool CanZoomY { get; set; }

        /// <summary>
        /// Builds a one-shot ZoomStepManipulator and calls only Started, so each wheel event
        /// applies exactly one zoom step.
        /// </summary>
        private static void HandleZoomByWheel(IPlotView view, OxyMouseWheelEventArgs args, double factor = 1)
        {
            var m = new ZoomStepManipulator(view)
            {
                Step = args.Delta * 0.001 * factor,
                FineControl = args.IsControlDown
            };

            m.Started(args);
        }
    }
}
