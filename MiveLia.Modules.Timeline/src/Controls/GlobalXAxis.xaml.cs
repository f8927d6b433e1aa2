using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuaneniaSoftware.Windows.Themes;
using Brirotra;

namespace MiveLia.Modules.Timeline.Controls;

/// <summary>
/// The class is for presenting the horizontal time axis above the tracks. 
/// Inherited from UserControl, using OxyPlot.Wpf PlotView (PlotViewBase).
/// Timeline and track panels canvases and this axis is zoomed with the Viewport value.
/// This class holds a Viewport value, which is viewport for tracks.
/// 
/// Panel control triggers viewport values, which are then applied to the 
/// _xAxis zoom function. Panels are zooming them selfs based on their timeconverters.
/// </summary>
internal partial class GlobalXAxis : System.Windows.Controls.UserControl
{
    protected PlotModel _plotModel;
    private OxyPlot.Axes.TimeSpanAxis _xAxis;

    public GlobalXAxis()
    {
        InitializeComponent();

        _plotModel = new PlotModel()
        {
            PlotType = PlotType.XY,
            Padding = new OxyThickness(0),
            PlotAreaBorderThickness = new OxyThickness(0),
            PlotMargins = new OxyThickness(0, 0, 0, double.NaN),
        };

        {
            _xAxis = new TimeSpanAxis()
            {
                Position = AxisPosition.Bottom,
                TickStyle = TickStyle.None,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineThickness = 1,
            };
        }

        _plotModel.Axes.Clear();
        _plotModel.Axes.Add(_xAxis);

        // Colours are applied after the axis is added, because only axes already in the model are
        // coloured.
        SetThemeColors(_plotModel);

        oplotview.Model = _plotModel;

        Loaded += ControlLoaded;
        Unloaded += ControlUnloaded;
    }

    private void ControlUnloaded(object sender, RoutedEventArgs e)
    {
        // The theme handler is attached only while loaded, so the static ThemeManager event does
        // not hold an unloaded axis.
        QuaneniaSoftware.Windows.Themes.ThemeManager.CurrentThemeChanged -= ThemeManager_CurrentThemeChanged;
    }

    private void ControlLoaded(object sender, RoutedEventArgs e)
    {
        QuaneniaSoftware.Windows.Themes.ThemeManager.CurrentThemeChanged += ThemeManager_CurrentThemeChanged;
    }

    private void ThemeManager_CurrentThemeChanged(object sender, EventArgs e)
    {
        SetThemeColors(_plotModel);
    }

    private void AdjustXAxisZoomBasedOnViewPort()
    {
        // The axis spans from Begin minus half the length to Begin plus half, centred on Begin;
        // Begin 10 s and Length 4 s shows 8 s to 12 s.
        var halfNowRange = Viewport.Length / 2;
        var minNow = Viewport.Begin - halfNowRange;
                
        _xAxis?.Zoom(minNow.TotalSeconds, (Viewport.Begin + halfNowRange).TotalSeconds);
        // Zoom does not redraw by itself, so the view is invalidated explicitly.
        oplotview.InvalidateVisual();
    }

    public static readonly DependencyProperty ViewportProperty =
        DependencyProperty.Register(
            nameof(Viewport),
            typeof(TimeInterval),
            typeof(GlobalXAxis),
            new PropertyMetadata(TimeInterval.Zero, OnViewportChanged));

    private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GlobalXAxis)d).OnViewportChanged((TimeInterval)e.OldValue, (TimeInterval)e.NewValue);
    }

    private void OnViewportChanged(TimeInterval oldValue, TimeInterval newValue)
    {
        // _xAxis is null while the constructor has not yet run, and equal intervals need no new
        // zoom.
        if (_xAxis == null || oldValue == newValue)
        {
            return;
        }

        AdjustXAxisZoomBasedOnViewPort();
    }

    public TimeInterval Viewport
    {
        get { return (TimeInterval)GetValue(ViewportProperty); }
        set { SetValue(ViewportProperty, value); }
    }

    /// <summary>
    /// All axis text, lines and gridlines take a single colour chosen by whether the current
    /// Quanenia theme is dark; a null model is ignored.
    /// </summary>
    public static void SetThemeColors(PlotModel _plotModel)
    {
        OxyColor AxisLabelColor;

        //Update theme values
        if (ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme))
        {
            AxisLabelColor = OxyColor.Parse("#eeeeee");
        }
        else
        {
            AxisLabelColor = OxyColor.Parse("#373738");
        }


        if (_plotModel != null)
        {
            _plotModel.TextColor = AxisLabelColor;

            foreach (var axis in _plotModel.Axes)
            {
                axis.TextColor = AxisLabelColor;
                axis.AxislineColor = AxisLabelColor;
                axis.TitleColor = AxisLabelColor;
                axis.MajorGridlineColor = AxisLabelColor;
                axis.MinorGridlineColor = AxisLabelColor;
                axis.ExtraGridlineColor = AxisLabelColor;
            }
        }
    }
}
