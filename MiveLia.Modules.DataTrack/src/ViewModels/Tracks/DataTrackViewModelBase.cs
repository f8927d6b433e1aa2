/*
 * Presents an indexed track repository as a chart track whose samples of type T can be drawn as a
 * line plot, a stacked plot or a heatmap, and exposes chart settings to a property grid. The
 * constructor builds the colour and feature-name editors from the repository's feature labels and
 * sets the initial Y zoom. It then subscribes to timeline events. Repository notifications drive
 * later updates: a Statistics change recomputes the Y zoom range, and a Shape change rebuilds the
 * palette and editors. Timeline mouse moves refresh MouseSample through the derived class's
 * GetSampleAt, and Dispose removes the timeline and editor handlers before disposing the
 * repository and DataPoints.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using Brirotra;
using MiveLia.Modules.DataTrack.ViewModels.Scroller;
using MiveLia.Modules.DataTrack.ViewModels.Visualizers;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using static MiveLia.Shell.Api.Services.Services;
using MiveLia.Track.Repositories;
using Prism.Commands;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks
{
    internal abstract class DataTrackViewModelBase<T>
        : TrackViewModelBase, IDynamicPropertyStateProvider, IDataTrackViewModel
    {
        #region Fields

        /// <summary>
        /// Kept with its element type so derived members and IndexNames can read feature labels,
        /// Shape and Statistics without casting the base class's repository.
        /// </summary>
        private readonly IIndexedTrackRepository<T> _dataRepository;
        private int _lineWidth;
        private bool _lineWithLocked;
        private DataChartType _chartType;
        private bool _chartTypeLocked;
        private bool _yZoomRangeLocked;
        private LinearGradientBrush _gradient;
        private bool _gradientLocked;
        private bool _interpolate;
        private bool _interpolateLocked;
        private ObservableCollection<FeatureNameColorEditorViewModel> _colorIndexNames;
        private ObservableCollection<FeatureNameEditorViewModel> _featureNames;
        /// <summary>
        /// One value per feature at the timeline's mouse position; replaced on every MouseTime
        /// change, so null or stale until GetSampleAt has run.
        /// </summary>
        private float[] _mouseSample;
        private ValueRange _dataValueRange;
        private DataAlignment _dataAlignment;
        private bool _dataAlignmentLocked;
        private bool _xAxisVisible;
        private bool _xAxisVisibleLocked;

        #endregion

        /// <summary>
        /// Called for each timeline MouseTime change; the returned array becomes MouseSample.
        /// </summary>
        protected abstract float[] GetSampleAt(TimeSpan time);

        #region Properties

        [Browsable(false)]
        public float[] MouseSample
        {
            get => _mouseSample;
            set => SetProperty(ref _mouseSample, value);
        }

        [Category("Visual")]
        [DisplayName("X Axis Visible")]
        [LockableProperty(nameof(XAxisVisibleLocked))]
        public bool XAxisVisible
        {
            get => _xAxisVisible;
            set => SetProperty(ref _xAxisVisible, value);
        }

        public bool XAxisVisibleLocked
        {
            get => _xAxisVisibleLocked;
            set => SetProperty(ref _xAxisVisibleLocked, value);
        }

        [Category("Visual")]
        [DisplayName("Data Alignment")]
        [Description("Choose to plot samples using begin, center, or end time.")]
        [LockableProperty(nameof(DataAlignmentLocked))]
        public DataAlignment DataAlignment
        {
            get => _dataAlignment;
            set => SetProperty(ref _dataAlignment, value);
        }

        public bool DataAlignmentLocked
        {
            get => _dataAlignmentLocked;
            set => SetProperty(ref _dataAlignmentLocked, value);
        }

        [Category("Visual")]
        [DisplayName("Palette")]
        [LockableProperty(nameof(GradientLocked))]
        public LinearGradientBrush Gradient
        {
            get => _gradient;
            set => SetProperty(ref _gradient, value);
        }

        public bool GradientLocked
        {
            get => _gradientLocked;
            set => SetProperty(ref _gradientLocked, value);
        }

        [Category("Visual")]
        [Description("Whether or not to use interpolation for the heatmap.")]
        [LockableProperty(nameof(InterpolateLocked))]
        public bool Interpolate
        {
            get => _interpolate;
            set => SetProperty(ref _interpolate, value);
        }

        public bool InterpolateLocked
        {
            get => _interpolateLocked;
            set => SetProperty(ref _interpolateLocked, value);
        }

        [Category("Visual")]
        [DisplayName(@"Y Axis Zoom")]
        [Description("Value range to display.")]
        [LockableProperty(nameof(YZoomRangeLocked))]
        public YZoomRangeEditorViewModel YZoomRange { get; set; }

        public bool YZoomRangeLocked
        {
            get => _yZoomRangeLocked;
            set => SetProperty(ref _yZoomRangeLocked, value);
        }

        public ValueRange DataValueRange
        {
            get => _dataValueRange;
            set => SetProperty(ref _dataValueRange, value);
        }

        [Category("Visual")]
        [DisplayName("Chart Type")]
        [Description("How to plot the data.")]
        [LockableProperty(nameof(ChartTypeLocked))]
        public DataChartType ChartType
        {
            get => _chartType;
            // SetProperty reports whether the value changed, so setting the same chart type again
            // raises nothing and keeps the current Y zoom.
            set
            {
                if (SetProperty(ref _chartType, value))
                {
                    // UpdatePropertyModel decides these properties' visibility from ChartType, so
                    // they are re-raised when it changes.
                    RaisePropertyChanged(nameof(LineWidth));
                    RaisePropertyChanged(nameof(Gradient));
                    RaisePropertyChanged(nameof(IndexNames));
                    RaisePropertyChanged(nameof(FeatureNames));
                    RaisePropertyChanged(nameof(ColorIndexNames));
                    RaisePropertyChanged(nameof(Interpolate));

                    // Each chart type has its own Y bounds: switching to Heatmap, for example,
                    // resets the zoom to 0..FlatSize.
                    UpdateYZoomRange();
                }
            }
        }

        public bool ChartTypeLocked
        {
            get => _chartTypeLocked;
            set => SetProperty(ref _chartTypeLocked, value);
        }

        [Browsable(false)]
        public RepositoryCollection<T> DataPoints { get; }

        [Category("Visual")]
        [DisplayName("Line Thickness")]
        [Description("Thickness of plot lines.")]
        [LockableProperty(nameof(LineWidthLocked))]
        public int LineWidth
        {
            get => _lineWidth;
            set => SetProperty(ref _lineWidth, value);
        }

        public bool LineWidthLocked
        {
            get => _lineWithLocked;
            set => SetProperty(ref _lineWithLocked, value);
        }

        /// <summary>
        /// Builds a new array from the repository on every read; RepositoryShapeChanged reads it
        /// several times, and each read makes a separate copy.
        /// </summary>
        [Browsable(false)]
        public string[] IndexNames => _dataRepository.GetFeatureLabels().ToArray();

        [Category("Track")]
        [DisplayName("Features")]
        [TypeConverter(typeof(ExpandableCollectionConverter))]
        public ReadOnlyObservableCollection<FeatureNameEditorViewModel> FeatureNames { get; }

        [Category("Track")]
        [DisplayName("Features (Colors)")]
        [TypeConverter(typeof(ExpandableCollectionConverter))]
        public ReadOnlyObservableCollection<FeatureNameColorEditorViewModel> ColorIndexNames { get; }

        [Browsable(false)]
        public ObservableCollection<Color> Colors { get; }

        /// <summary>
        /// Number of values per sample, or 0 when the repository or its shape is null.
        /// </summary>
        public int FlatSize => _dataRepository?.Shape?.Flat ?? 0;

        [Category("Track")]
        [DisplayName("Axis Name")]
        public string AxisName => _dataRepository.Shape?[0]?.Name ?? string.Empty;

        [Category("Statistics")]
        [DisplayName("Running Statistics")]
        public IRunningStatistics Statistics => _dataRepository.Statistics;

        [Browsable(false)]
        public Shape Shape => _dataRepository.Shape;

        public ICommand ExportAsImageCommand { get; }

        #endregion

        protected override void UpdatePropertyModel(IExtendedPropertyModel model)
        {
            base.UpdatePropertyModel(model);

            // Line thickness only applies to line plots, the palette, plain feature names and
            // interpolation only to heatmaps, and the coloured name editors only to line and
            // stacked plots.
            UpdateModelVisible(model, nameof(LineWidth), ChartType == DataChartType.LinePlot);
            UpdateModelVisible(model, nameof(Gradient), ChartType == DataChartType.Heatmap);
            UpdateModelVisible(model, nameof(FeatureNames), ChartType == DataChartType.Heatmap);
            UpdateModelVisible(model, nameof(ColorIndexNames), ChartType == DataChartType.LinePlot || ChartType == DataChartType.Stacked);
            UpdateModelVisible(model, nameof(Interpolate), ChartType == DataChartType.Heatmap);

            switch (ChartType)
            {
                case DataChartType.Heatmap:
                    // The list starts expanded only when it is visible and has six or fewer
                    // entries; with a null list the lifted comparison is false, so it stays
                    // collapsed.
                    if (model.Name == nameof(FeatureNames) && FeatureNames?.Count <= 6 && model.IsVisible)
                    {
                        model.IsExpanded = true;
                    }
                    break;
                case DataChartType.LinePlot:
                case DataChartType.Stacked:
                    if (model.Name == nameof(ColorIndexNames) && ColorIndexNames?.Count <= 6 && model.IsVisible)
                    {
                        model.IsExpanded = true;
                    }
                    break;
            }
        }

        #region Constructor

        public DataTrackViewModelBase(ITimelineViewModel timeline, IIndexedTrackRepository<T> dataRepository, IPropertiesService propertiesService) : base(timeline, dataRepository, propertiesService)
        {
            // Set on the field so no change notification fires before the remaining state exists.
            _dataAlignment = DataAlignment.Center;
            YZoomRange = new YZoomRangeEditorViewModel();
            // Must be assigned before RepositoryShapeChanged, which reads IndexNames from this
            // repository.
            _dataRepository = dataRepository;

            Gradient = MiveLiaHeatmapColorPalettes.Viridis.Brush;

            // The collections have to exist before RepositoryShapeChanged, which clears and
            // refills them.
            Colors = new ObservableCollection<Color>();
            _colorIndexNames = new ObservableCollection<FeatureNameColorEditorViewModel>();
            ColorIndexNames = new ReadOnlyObservableCollection<FeatureNameColorEditorViewModel>(_colorIndexNames);
            _featureNames = new ObservableCollection<FeatureNameEditorViewModel>();
            FeatureNames = new ReadOnlyObservableCollection<FeatureNameEditorViewModel>(_featureNames);

            ExportAsImageCommand = new DelegateCommand(ExecuteExportAsImageCommand);

            RepositoryShapeChanged();

            Interpolate = false;

            DataPoints = new RepositoryCollection<T>(dataRepository);

            LineWidth = 2;

            // Sets YZoomRange.MinMax from the statistics, which ZoomOutYAxis below then copies
            // into the visible range.
            UpdateYZoomRange();
            Timeline.ZoomShowAllYAxis += Timeline_ZoomShowAllYAxis;
            Timeline.PropertyChanged += TimelinePropertyChanged;
            ZoomOutYAxis();

            Visualizers.Add(new FocusBarChartViewModel(this));
            OverviewScroller = new LineSeriesTrackOverviewViewModel(this);

            // Every lockable setting except the Y zoom starts locked.
            GradientLocked = true;
            ChartTypeLocked = true;
            DataAlignmentLocked = true;
            LineWidthLocked = true;
            InterpolateLocked = true;
            XAxisVisibleLocked = true;

            YZoomRangeLocked = false;
        }

        #endregion

        private void ExecuteExportAsImageCommand()
        {
            const int width = 1024;
            // Fixed aspect ratio: 1024 / 1.61803 is about 632.9, and the int cast truncates it to
            // a height of 632.
            var height = (int)(width / 1.61803);

            try
            {
                var frequencyTrackViewModel = this as FrequencyTrackViewModel;
                // Only frequency tracks supply a time offset and a sample step; other tracks use
                // zero for both.
                var offset = this is FrequencyTrackViewModel frequency 
                    ? frequency.Offset 
                    : TimeSpan.Zero;
                var step = frequencyTrackViewModel?.Frequency ?? 0;
                var colors = ColorIndexNames
                    ?.Select(x => x.Color)
                    .ToArray();
                var names = ColorIndexNames
                    .Select(x => x.Name)
                    .ToArray();

                // The chosen exporter receives the same chart settings the track uses on screen;
                // any failure while creating or copying the image is shown as an error dialog
                // instead of propagating.
                using var img = ChartType switch
                {
                    DataChartType.Heatmap => PlotImageExporter.CreateHeatmapImage(Name, Interpolate, width, height, TrackInterval, DataPoints, FlatSize, Gradient),
                    DataChartType.LinePlot => PlotImageExporter.CreateLinePlotImage(Name, width, height, TrackInterval, DataPoints, FlatSize, LineWidth, DataAlignment, colors, names, offset, step),
                    DataChartType.Stacked => PlotImageExporter.CreateStackedPlotImage(Name, width, height, TrackInterval, DataPoints, FlatSize, DataAlignment, colors, names, offset, step),
                    _ => throw new NotSupportedException("Unknown chart type.")
                };

                PlotImageExporter.CopyImageToClipboard(img);
            }
            catch (Exception e)
            {
                SystemDialogService.ShowErrorDialog(e.Message);
            }
        }
        
        private void UpdateYZoomRange()
        {
            // Since this can be called from a thread besides the main thread,
            // we need to wrap it in the main dispatcher.
            DispatcherHelper.Invoke(() =>
            {
                // Without statistics the line-plot range falls back to -1..1.
                var dataRange = ValueRange.MinMax(_dataRepository.Statistics?.Minimum ?? -1, _dataRepository.Statistics?.Maximum ?? 1);

                // Stacked plots use the identity range, line plots the data's min..max, and
                // heatmaps one unit per feature, so four features give 0..4.
                var range = ChartType switch
                {
                    DataChartType.Stacked => ValueRange.Identity,
                    DataChartType.LinePlot => dataRange,
                    DataChartType.Heatmap => new ValueRange(0, FlatSize),
                    _ => throw new ArgumentOutOfRangeException()
                };

                // A NaN range (statistics of no samples) leaves the current zoom untouched rather than clearing
                // it. MinMax is assigned before VisibleRange so that the visible range is set
                // against the new bounds.
                if (!double.IsNaN(range.Begin) && !double.IsNaN(range.Length))
                {
                    YZoomRange.MinMax = range;
                    YZoomRange.VisibleRange = range;
                }

            });
        }

        private void TimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only mouse-time changes matter here; other timeline property changes are ignored.
            if(e.PropertyName == nameof(ITimelineViewModel.MouseTime))
            {
                UpdateSelectedDataPoint();
            }
        }

        private void UpdateSelectedDataPoint()
        {
            MouseSample = GetSampleAt(Timeline.MouseTime);
        }

        private void RepositoryShapeChanged()
        {
            // Colours are assigned to features in order and repeat after six, so with eight
            // features the seventh and eighth get the first and second entries.
            var palette = new List<Color>() {
                GetColor("#4c72b0"),
                GetColor("#55a868"),
                GetColor("#c44e52"),
                GetColor("#8172b2"),
                GetColor("#ccb974"),
                GetColor("#64b5cd"),
            };

            var colors = IndexNames?
                .Select((_, index) => palette[index % palette.Count])
                .ToArray();

            // Colors is replaced only when labels exist, so a null label list keeps the previous
            // colours.
            if (colors != null)
            {
                Colors.Clear();
                Colors.AddRange(colors);
            }


            if (IndexNames != null)
            {
                // Handlers come off before the old editors are dropped, so discarded editors can
                // no longer set MetaModified. Unhooking only this list is enough because both
                // lists hold the same objects.
                foreach (var x in _colorIndexNames)
                {
                    x.PropertyChanged -= FeatureNameEditorViewModelOnPropertyChanged;
                }

                _colorIndexNames.Clear();
                _featureNames.Clear();

                for (var idx = 0; idx < IndexNames.Length; idx++)
                {
                    // Each editor gets its index plus the shared label array and Colors
                    // collection, so entry idx relates to label idx and colour idx.
                    var name = new FeatureNameColorEditorViewModel(idx, IndexNames, Colors);
                    name.PropertyChanged += FeatureNameEditorViewModelOnPropertyChanged;
                    _colorIndexNames.Add(name);
                    // The same instance goes into both lists, so the colour view and the
                    // plain-name view edit one object per feature.
                    _featureNames.Add(name);
                }

                RaisePropertyChanged(nameof(ColorIndexNames));
            }

            // Feature count and axis name come from the shape, so they are re-raised even when
            // there are no labels.
            RaisePropertyChanged(nameof(FlatSize));
            RaisePropertyChanged(nameof(AxisName));
        }

        private void FeatureNameEditorViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a feature rename marks the track metadata as modified; other editor property
            // changes, such as colour, do not.
            if (e.PropertyName == nameof(FeatureNameEditorViewModel.Name))
            {
                MetaModified = true;
            }
        }

        private static Color GetColor(string argb) => (Color)ColorConverter.ConvertFromString(argb);

        public override void SavePayload() { }

        protected override void OnDataRepositoryPropertyChanged(string propertyName)
        {
            base.OnDataRepositoryPropertyChanged(propertyName);
            // Statistics changes move the Y bounds, and Shape changes rebuild colours and feature
            // editors; other repository properties are left to the base class.
            switch (propertyName)
            {
                case nameof(IDataTrackRepository.Statistics):
                    RaisePropertyChanged(nameof(Statistics));
                    UpdateYZoomRange();
                    break;
                case nameof(IDataTrackRepository.Shape):
                    RepositoryShapeChanged();
                    break;
            }
        }

        private void Timeline_ZoomShowAllYAxis(object sender, EventArgs e)
        {
            ZoomOutYAxis();
        }

        private void ZoomOutYAxis()
        {
            // Shows the full bounds last set by UpdateYZoomRange, undoing any user zoom on the Y
            // axis.
            YZoomRange.VisibleRange = YZoomRange.MinMax;
        }

        public override void OnDynamicPropertyCreated(IExtendedPropertyModel model)
        {
            base.OnDynamicPropertyCreated(model);

            // Uses the same six-entry rule as UpdatePropertyModel for newly created property rows,
            // regardless of the current chart type.
            if (((IDataModel)model).Name == nameof(FeatureNames))
            {
                if (FeatureNames != null && FeatureNames.Count <= 6 && model.IsVisible)
                {
                    ((IDataModel)model).IsExpanded = true;
                }
            }

            if (((IDataModel)model).Name == nameof(ColorIndexNames))
            {
                if (ColorIndexNames != null && ColorIndexNames.Count <= 6 && model.IsVisible)
                {
                    ((IDataModel)model).IsExpanded = true;
                }
            }
        }

        /// <inheritdoc />
        public override bool CanResize => Visible;

        /// <inheritdoc />
        public override bool CanGenerateLabelTrack => true;


        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Unsubscribing stops the timeline from keeping this view model alive and calling
                // into it after disposal.
                Timeline.PropertyChanged -= TimelinePropertyChanged;
                Timeline.ZoomShowAllYAxis -= Timeline_ZoomShowAllYAxis;
                foreach (var x in _colorIndexNames)
                {
                    x.PropertyChanged -= FeatureNameEditorViewModelOnPropertyChanged;
                }
                // The repository is disposed here as well, so after disposal it cannot be used
                // through this track or the collection wrapping it.
                _dataRepository?.Dispose();
                DataPoints?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Check if the data points for this track contains NaNs or empty values.
        /// </summary>
        /// <returns>False if track contains NaNs or empty values.</returns>
        public bool ContainsNanOrEmptyDataPoints()
        {
            // Only time-coded float arrays and plain float arrays are inspected; any other T, or a
            // null DataPoints, falls through to true.
            switch (DataPoints)
            {
                case RepositoryCollection<TimeCoded<float[]>> timeCodedFloat:
                {
                    // Stops at the first sample with a NaN value and returns false.
                    if (timeCodedFloat.Any(tc => tc.Value.Any(f => float.IsNaN(f) || string.IsNullOrEmpty(f.ToString()))))
                    {
                        return false;
                    }
                    break;
                }
                case RepositoryCollection<float[]> floatCollection:
                {
                    // Same test for plain float-array samples: one NaN anywhere gives false.
                    if(floatCollection.Any(f => f.Any(v => float.IsNaN(v) || string.IsNullOrWhiteSpace(v.ToString()))))
                    {
                        return false;
                    }
                    break;
                }
            }
            return true;
        }
    }
}
