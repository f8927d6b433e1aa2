/*
 * Presents one regression evaluation to a view. LoadModel copies the metric values from a
 * RegressionEvaluation into bindable properties. It rebuilds two pairs of plots, a histogram and a
 * quantile plot, one pair for the average residuals and one for the max residuals. It also wraps
 * the per-file results in a paginated collection. The four PlotModel instances are created once in
 * the constructor and kept for the life of the view model, and LoadModel only replaces their
 * series and asks them to redraw. PaginationCount writes through to the paginated collection, so
 * that collection must exist before the property is set.
 */
using QuaneniaSoftware.Windows.Themes;
using Brirotra.ConfusionMatrix;
using Brirotra.RegressionEvaluation;
using Prism.Commands;
using Prism.Mvvm;
using MathNet.Numerics.Distributions;
using System.Collections.Generic;
using OxyPlot;
using System;
using OxyPlot.Series;
using System.Linq;
using System.Windows.Input;
using OxyPlot.Axes;

namespace MiveLia.RegressionEvaluationControls.ViewModels
{
    public class RegressionEvaluationViewModel : BindableBase
    {
        string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        double rSquared;
        public double RSquared
        {
            get { return rSquared; }
            set { SetProperty(ref rSquared, value); }
        }

        double meanAbsoluteError;
        public double MeanAbsoluteError
        {
            get { return meanAbsoluteError; }
            set { SetProperty(ref meanAbsoluteError, value); }
        }

        double meanSquareError;
        public double MeanSquareError
        {
            get { return meanSquareError; }
            set { SetProperty(ref meanSquareError, value); }
        }

        double rootMeanSquaredError;
        public double RootMeanSquaredError
        {
            get { return rootMeanSquaredError; }
            set { SetProperty(ref rootMeanSquaredError, value); }
        }

        List<RegressionFileEvaluation> regressionFileEvaluations;
        public List<RegressionFileEvaluation> RegressionFileEvaluations
        {
            get { return regressionFileEvaluations; }
            set { SetProperty(ref regressionFileEvaluations, value); }
        }

        /// <summary>
        /// Created once in the constructor and never reassigned, so a view bound to them keeps the
        /// same instances while LoadModel swaps their Series.
        /// </summary>
        public PlotModel ResidualModelMax { get; }
        public PlotModel QuantileModelMax { get; }
        public PlotModel ResidualModelAvg { get; }
        public PlotModel QuantileModelAvg { get; }

        double[] residualsAvg;
        public double[] ResidualsAvg
        {
            get { return residualsAvg; }
            set { SetProperty(ref residualsAvg, value); }
        }

        double[] residualsMax;
        public double[] ResidualsMax
        {
            get { return residualsMax; }
            set { SetProperty(ref residualsMax, value); }
        }

        /// <summary>
        /// Holds the last model passed to LoadModel.
        /// </summary>
        public RegressionEvaluation _model;

        PaginatedCollection<RegressionFileEvaluation> paginatedRegressionFiles;
        public PaginatedCollection<RegressionFileEvaluation> PaginatedRegressionFiles
        {
            get { return paginatedRegressionFiles; }
            set { SetProperty(ref paginatedRegressionFiles, value); }
        }

        int _totalRegressionFilesCount;
        public int TotalRegressionFilesCount
        {
            get { return _totalRegressionFilesCount; }
            set { SetProperty(ref _totalRegressionFilesCount, value); }
        }

        int _paginationCount;
        public int PaginationCount
        {
            get { return _paginationCount; }
            set
            {
                // Besides raising change notification, the setter pushes the new page size into
                // the collection and reloads the current page. PaginatedRegressionFiles must
                // therefore already be assigned, which LoadModel does before it sets this
                // property.
                SetProperty(ref _paginationCount, value);
                PaginatedRegressionFiles.itemsPerPage = _paginationCount;
                PaginatedRegressionFiles.LoadPage();
            }
        }

        public ICommand NavigateRegressionDocumentationCommand { get; }

        public RegressionEvaluationViewModel()
        {
            // The command is fixed for the view model's lifetime, so a binding to it never needs
            // refreshing.
            NavigateRegressionDocumentationCommand = new DelegateCommand(NavigateRegressionDocumentation);

            // OxyThickness takes left, top, right and bottom, so only the left and bottom edges of
            // the plot area get a 2-unit border.
            ResidualModelAvg = new PlotModel() { PlotAreaBorderThickness = new OxyThickness(2, 0, 0, 2), PlotAreaBorderColor = OxyColor.FromArgb(255, 200, 200, 200) };
            QuantileModelAvg = new PlotModel() { PlotAreaBorderThickness = new OxyThickness(2, 0, 0, 2), PlotAreaBorderColor = OxyColor.FromArgb(255, 200, 200, 200) };
            ResidualModelMax = new PlotModel() { PlotAreaBorderThickness = new OxyThickness(2, 0, 0, 2), PlotAreaBorderColor = OxyColor.FromArgb(255, 200, 200, 200) };
            QuantileModelMax = new PlotModel() { PlotAreaBorderThickness = new OxyThickness(2, 0, 0, 2), PlotAreaBorderColor = OxyColor.FromArgb(255, 200, 200, 200) };

            // The theme pass overwrites the border colour set just above. The new models have no
            // axes or legends yet, so only the model-level colours take effect here.
            SetThemeColors(ResidualModelAvg);
            SetThemeColors(QuantileModelAvg);
            SetThemeColors(ResidualModelMax);
            SetThemeColors(QuantileModelMax);
        }

        private void SetThemeColors(PlotModel plotModel)
        {
            // The colour comes from the theme active when this runs, and within this class it runs
            // only from the constructor.
            var visualColor = ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme) ? OxyColors.WhiteSmoke : OxyColors.Black;

            plotModel.TextColor = visualColor;
            plotModel.TitleColor = visualColor;
            plotModel.PlotAreaBorderColor = visualColor;
            plotModel.SubtitleColor = visualColor;

            foreach (var axis in plotModel.Axes)
            {
                axis.TextColor = visualColor;
                axis.AxislineColor = visualColor;
                axis.TitleColor = visualColor;
            }

            foreach (var legends in plotModel.Legends)
            {
                legends.TextColor = visualColor;
                legends.LegendTextColor = visualColor;
            }
        }

        /// <summary>
        /// The scalar metrics are always copied. Each residual plot pair and the paging are rebuilt
        /// only when their source data is present.
        /// </summary>
        public void LoadModel(RegressionEvaluation model)
        { 
            _model = model;
            Name = model.Name;
            RSquared = model.RSquared;
            MeanAbsoluteError = model.MeanAbsoluteError;
            MeanSquareError = model.MeanSquareError;
            RootMeanSquaredError = model.RootMeanSquaredError;
            RegressionFileEvaluations = model.RegressionFileEvaluations;


            // An empty array leaves ResidualsAvg and both Avg plots as an earlier load left them.
            if (model.ResidualsAvg.Length != 0)
            {
                ResidualsAvg = model.ResidualsAvg;
                // Series are cleared first so a second load does not stack new series on top of
                // the old ones.
                ResidualModelAvg.Series.Clear();
                QuantileModelAvg.Series.Clear();

                ResidualModelAvg.Series.Add(GetHistogram(ResidualsAvg));
                var (scatterSeries, lineSeries) = GetLinePlotValues(ResidualsAvg);
                QuantileModelAvg.Series.Add(scatterSeries);
                QuantileModelAvg.Series.Add(lineSeries);

                // Passing true makes OxyPlot re-read the replaced series data before redrawing.
                QuantileModelAvg.InvalidatePlot(true);
                ResidualModelAvg.InvalidatePlot(true);
            }

            // Handled like the Avg branch, and independently of it, so one pair can refresh while
            // the other keeps older content.
            if (model.ResidualsMax.Length != 0)
            {
                ResidualsMax = model.ResidualsMax;
                ResidualModelMax.Series.Clear();
                QuantileModelMax.Series.Clear();

                ResidualModelMax.Series.Add(GetHistogram(ResidualsMax));
                var (scatterSeries, lineSeries) = GetLinePlotValues(ResidualsMax);
                QuantileModelMax.Series.Add(scatterSeries);
                QuantileModelMax.Series.Add(lineSeries);

                ResidualModelMax.InvalidatePlot(true);
                QuantileModelMax.InvalidatePlot(true);
            }

            // A null list leaves the previous paged collection and total count in place.
            if(RegressionFileEvaluations != null)
            {
                PaginatedRegressionFiles = new PaginatedCollection<RegressionFileEvaluation>(10);
                PaginatedRegressionFiles.allItems.AddRange(RegressionFileEvaluations);
                PaginatedRegressionFiles.LoadPage();
                TotalRegressionFilesCount = PaginatedRegressionFiles.allItems.Count;
                // This runs the PaginationCount setter even though the value is unchanged. It
                // writes 10 back to itemsPerPage and loads the page a second time.
                PaginationCount = PaginatedRegressionFiles.itemsPerPage;
            }
        }

        /// <summary>
        /// Builds one bar per consecutive run of up to 10 residuals, spanning that run's min to
        /// max. For example, 25 residuals give runs starting at 0, 10 and 20 with sizes 10, 10 and
        /// 5, so three bars. Ranges follow array order rather than sorted value bands, so
        /// neighbouring bars may overlap on the x axis.
        /// </summary>
        HistogramSeries GetHistogram(double[] residuals)
        {
            //Each bar of the histogram covers a group of 10 values, and there is a potentially large number of values.
            //So we cheat a little and just take the min and max from a group of 10 values in the residuals list.
            //For consecutive bars, we increment by 10, to avoid duplicates.
            var histogram = new HistogramSeries { StrokeThickness = 1 };
            var chunkSize = 10;

            for (int i = 0; i < residuals.Length; i += chunkSize)
            {
                // The last chunk can be shorter than 10, but it is never empty because i stays
                // below residuals.Length.
                double[] chunk = residuals.Skip(i).Take(chunkSize).ToArray();
                var binMin = chunk.Min();
                var binMax = chunk.Max();
                var count = chunk.Count();
                double Count = count; //for some reason HistogramItem has a weird constructor which needs a double count
                // The third argument is the bar's area and the fourth its count, and both receive
                // the chunk size.
                var item = new HistogramItem(binMin, binMax, Count, count);
                histogram.Items.Add(item);
            }

            return histogram;
        }

        (ScatterSeries, LineSeries) GetLinePlotValues(double[] residuals)
        {
            //This logic was taken from Python's statsmodel project, function "qqplot" in info_plots.py
            //https://github.com/statsmodels/statsmodels/blob/v0.12.1/statsmodels/graphics/gofplots.py#L1007-L1012
            var theoreticalQuantiles = residuals.Select((x, i) => Normal.InvCDF(0.0, 1.0, (i + 1) * 1.0 / residuals.Length)).ToArray();
            // Each residual, in its array order, is paired with the standard normal quantile at
            // probability (i+1)/n, computed in the line above.
            var scatterSeries = new ScatterSeries { MarkerType = MarkerType.Circle };

            var lineSeries = new LineSeries { StrokeThickness = 1, Color = OxyColors.Red };
            var theoreticalQuantilesQ1 = Normal.InvCDF(0.0, 1.0, 0.25);
            var theoreticalQuantilesQ3 = Normal.InvCDF(0.0, 1.0, 0.75);
            // Integer division picks positions n/4 and 3n/4, so n = 10 gives indices 2 and 7.
            // These are the sample quartiles only when the array arrives sorted ascending.
            var q1 = residuals[residuals.Length / 4];
            var q3 = residuals[3 * residuals.Length / 4];
            // Slope and intercept x make the reference line pass through (normal Q1, q1) and
            // (normal Q3, q3). The normal quartiles are about −0.674 and 0.674, so the slope is
            // (q3 − q1) / 1.349.
            var slope = (q3 - q1) / (theoreticalQuantilesQ3 - theoreticalQuantilesQ1);
            var x = q1 - slope * theoreticalQuantilesQ1;

            for (int i = 0; i < residuals.Length; i++)
            {
                // The scatter shows residuals against theoretical quantiles, and the red line is
                // evaluated at the same x values, so both series have n points.
                scatterSeries.Points.Add(new ScatterPoint(theoreticalQuantiles[i], residuals[i]));
                lineSeries.Points.Add(new DataPoint(theoreticalQuantiles[i], slope * theoreticalQuantiles[i] + x));
            }

            return (scatterSeries, lineSeries);
        }

        private void NavigateRegressionDocumentation()
        {
            // Any exception from opening the browser is logged instead of propagating out of the
            // command.
            try
            {
                MiveLia.Wpf.Utils.SystemBrowserHelper.OpenBrowser("https://developer.docs.example/model-evaluation/evaluating-regression-model");
            }
            catch (Exception)
            {
                Brirotra.Logger.AppLog.WriteError("App", "Regression documentation link is not accesible!");
            }
        }
    }
}
