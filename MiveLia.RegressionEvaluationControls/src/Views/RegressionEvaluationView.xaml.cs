/*
 * Code-behind for the regression evaluation view. Each button handler applies the same zoom or
 * reset to all four plots named in the XAML. Each zoom helper changes only the linear axes at one
 * position and then asks the plot to redraw. Zooming moves each end by 10% of the current visible
 * span.
 */
using OxyPlot;
using OxyPlot.Axes;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.RegressionEvaluationControls.Views
{
    /// <summary>
    /// Interaction logic for RegressionEvaluationView.xaml
    /// </summary>
    public partial class RegressionEvaluationView : UserControl
    {
        public RegressionEvaluationView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The x handlers act on all four plots together, so their bottom axes stay zoomed in step.
        /// </summary>
        private void ZoomInXButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomInX(ResidualModelAvgPlot.Model);
            ZoomInX(ResidualModelMaxPlot.Model);
            ZoomInX(QuantileModelAvgPlot.Model);
            ZoomInX(QuantileModelMaxPlot.Model);
        }

        private void ZoomOutXButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomOutX(ResidualModelAvgPlot.Model);
            ZoomOutX(ResidualModelMaxPlot.Model);
            ZoomOutX(QuantileModelAvgPlot.Model);
            ZoomOutX(QuantileModelMaxPlot.Model);
        }

        private void ZoomInYButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomInY(ResidualModelAvgPlot.Model);
            ZoomInY(ResidualModelMaxPlot.Model);
            ZoomInY(QuantileModelAvgPlot.Model);
            ZoomInY(QuantileModelMaxPlot.Model);
        }

        private void ZoomOutYButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomOutY(ResidualModelAvgPlot.Model);
            ZoomOutY(ResidualModelMaxPlot.Model);
            ZoomOutY(QuantileModelAvgPlot.Model);
            ZoomOutY(QuantileModelMaxPlot.Model);
        }

        /// <summary>
        /// Undoes every zoom on all four plots at once.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset(ResidualModelAvgPlot.Model);
            Reset(ResidualModelMaxPlot.Model);
            Reset(QuantileModelAvgPlot.Model);
            Reset(QuantileModelMaxPlot.Model);
        }

        /// <summary>
        /// Shrinks each bottom linear axis by 10% of its visible span at each end, so 0–100 becomes
        /// 10–90. Axes of other types or positions are left unchanged, and so are models without
        /// such axes.
        /// </summary>
        private void ZoomInX(PlotModel model)
        {
            foreach (var axis in model.Axes)
            {
                if (axis is LinearAxis && axis.Position == AxisPosition.Bottom)
                {
                    axis.Zoom(axis.ActualMinimum + 0.1 * (axis.ActualMaximum - axis.ActualMinimum),
                        axis.ActualMaximum - 0.1 * (axis.ActualMaximum - axis.ActualMinimum));
                }
            }

            // Passing false redraws with the new axis range without re-reading series data.
            model.InvalidatePlot(false);
        }

        /// <summary>
        /// Widens by 10% at each end, so 0–100 becomes −10–110. Zooming in then out does not return
        /// to the start because each step uses the current span, so 10–90 widens to 2–98.
        /// </summary>
        private void ZoomOutX(PlotModel model)
        {
            foreach (var axis in model.Axes)
            {
                if (axis is LinearAxis && axis.Position == AxisPosition.Bottom)
                {
                    axis.Zoom(axis.ActualMinimum - 0.1 * (axis.ActualMaximum - axis.ActualMinimum),
                        axis.ActualMaximum + 0.1 * (axis.ActualMaximum - axis.ActualMinimum));
                }
            }

            model.InvalidatePlot(false);
        }

        /// <summary>
        /// Same as ZoomInX but for left linear axes, which carry the vertical scale.
        /// </summary>
        private void ZoomInY(PlotModel model)
        {
            foreach (var axis in model.Axes)
            {
                if (axis is LinearAxis && axis.Position == AxisPosition.Left)
                {
                    axis.Zoom(axis.ActualMinimum + 0.1 * (axis.ActualMaximum - axis.ActualMinimum),
                        axis.ActualMaximum - 0.1 * (axis.ActualMaximum - axis.ActualMinimum));
                }
            }

            model.InvalidatePlot(false);
        }

        /// <summary>
        /// Same as ZoomOutX but for left linear axes.
        /// </summary>
        private void ZoomOutY(PlotModel model)
        {
            foreach (var axis in model.Axes)
            {
                if (axis is LinearAxis && axis.Position == AxisPosition.Left)
                {
                    axis.Zoom(axis.ActualMinimum - 0.1 * (axis.ActualMaximum - axis.ActualMinimum),
                        axis.ActualMaximum + 0.1 * (axis.ActualMaximum - axis.ActualMinimum));
                }
            }

            model.InvalidatePlot(false);
        }

        private void Reset(PlotModel model)
        {
            // Drops any zoom, so every axis goes back to the range it takes from its own settings
            // and the data.
            model.ResetAllAxes();
            model.InvalidatePlot(false);
        }
    }
}
