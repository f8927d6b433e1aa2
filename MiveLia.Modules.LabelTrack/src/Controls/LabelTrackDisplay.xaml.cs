/*
 * Draws labels as 8 px bars on a time axis. Data, Viewport, Timeline, YIndex and the two brushes
 * are dependency properties. Changing any of them calls InvalidateVisual, and so do changes to the
 * bound collection's contents, so WPF reruns OnRender. OnRender stretches the timeline by half the
 * viewport on each side, maps that range onto the control's width, and draws one bar per visible
 * label at a row offset taken from YIndex.
 */
using Brirotra;
using MiveLia.Track.Repositories;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiveLia.Modules.LabelTrack.Controls;

internal partial class LabelTrackDisplay : UserControl
{
    #region Dependency properties

    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
        nameof(Data),
        typeof(ObservableCollection<ILabel>),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            null,
            DataPropertyChanged));
    /// <summary>
    /// Moves the CollectionChanged handler from the old collection to the new one. Only the bound
    /// collection then triggers redraws, and a replaced collection no longer holds a handler on
    /// this control.
    /// </summary>
    private static void DataPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (LabelTrackDisplay)d;
        if (e.OldValue is ObservableCollection<ILabel> oldData)
        {
            oldData.CollectionChanged -= self.Data_CollectionChanged;
        }
        if (e.NewValue is ObservableCollection<ILabel> newData)
        {
            newData.CollectionChanged += self.Data_CollectionChanged;
        }
        self.InvalidateVisual();
    }
    /// <summary>
    /// Any add, remove, replace or reset causes a full redraw. Edits to the properties of a label
    /// already in the collection do not raise this event, so they do not redraw here.
    /// </summary>
    private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        InvalidateVisual();
    }
    public ObservableCollection<ILabel> Data
    {
        get { return (ObservableCollection<ILabel>)GetValue(DataProperty); }
        set { SetValue(DataProperty, value); }
    }

    public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(
        nameof(Viewport),
        typeof(TimeInterval),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            TimeInterval.Zero,
            ViewportPropertyChanged));
    private static void ViewportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LabelTrackDisplay)d).InvalidateVisual();
    }
    public TimeInterval Viewport
    {
        get { return (TimeInterval)GetValue(ViewportProperty); }
        set { SetValue(ViewportProperty, value); }
    }

    public static readonly DependencyProperty TimelineProperty = DependencyProperty.Register(
        nameof(Timeline),
        typeof(TimeInterval),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            TimeInterval.Zero,
            TimelinePropertyChanged));
    private static void TimelinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LabelTrackDisplay)d).InvalidateVisual();
    }
    public TimeInterval Timeline
    {
        get { return (TimeInterval)GetValue(TimelineProperty); }
        set { SetValue(TimelineProperty, value); }
    }

    public static readonly DependencyProperty YIndexProperty = DependencyProperty.Register(
        nameof(YIndex),
        typeof(int),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            0,
            YIndexPropertyChanged));
    private static void YIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LabelTrackDisplay)d).InvalidateVisual();
    }
    public int YIndex
    {
        get { return (int)GetValue(YIndexProperty); }
        set { SetValue(YIndexProperty, value); }
    }

    public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register(
        nameof(FillBrush),
        typeof(Brush),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            CreateSolidBrush("#88007ACC"),
            FillBrushPropertyChanged));
    private static void FillBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LabelTrackDisplay)d).InvalidateVisual();
    }
    public Brush FillBrush
    {
        get { return (Brush)GetValue(FillBrushProperty); }
        set { SetValue(FillBrushProperty, value); }
    }

    public static readonly DependencyProperty ItemBorderBrushProperty = DependencyProperty.Register(
        nameof(ItemBorderBrush),
        typeof(Brush),
        typeof(LabelTrackDisplay),
        new PropertyMetadata(
            CreateSolidBrush("#99007ACC"),
            ItemBorderBrushPropertyChanged));
    private static void ItemBorderBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LabelTrackDisplay)d).InvalidateVisual();
    }
    public Brush ItemBorderBrush
    {
        get { return (Brush)GetValue(ItemBorderBrushProperty); }
        set { SetValue(ItemBorderBrushProperty, value); }
    }
    #endregion

    /// <summary>
    /// Parses a color string such as "#88007ACC" (alpha first) into a brush. If the conversion
    /// gives null, the default Color is used instead.
    /// </summary>
    private static Brush CreateSolidBrush(string color)
    {
        return new SolidColorBrush((Color?)ColorConverter.ConvertFromString(color) ?? default);
    }


    public LabelTrackDisplay()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The pen is cached between renders. It is rebuilt only when the ItemBorderBrush reference
    /// differs from the pen's brush. It is frozen so it cannot be changed after creation.
    /// </summary>
    Pen _borderPen;

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Nothing is drawn until a collection is bound and a non-zero timeline is set.
        if (Data == null || Timeline == TimeInterval.Zero)
        {
            return;
        }

        if (_borderPen == null || _borderPen.Brush != ItemBorderBrush)
        {
            _borderPen = new Pen(ItemBorderBrush, 1);
            _borderPen.Freeze();
        }

        // Worked example: timeline 0–60 s and viewport 20 s give a range of −10 to 70 s. That is
        // 80 s, so an 800 px wide control gives 10 px per second.
        var tlBegin = -Viewport.Length / 2 + Timeline.Begin;
        var tlEnd = Viewport.Length / 2 + Timeline.End;

        var tlScale = ActualWidth / (tlEnd - tlBegin).TotalSeconds;

        foreach (var x in Data)
        {
            // Null entries and labels with negative duration are skipped. A label with zero
            // duration still gets a zero-width bar.
            if (x == null || (x.Duration < 0))
            {
                continue;
            }

            // Start and Duration are used as seconds. With the numbers above, a label at 5 s
            // lasting 2 s gives stIdx = (5 + 10)·10 = 150 and enIdx = 150 + 20 = 170. The int
            // casts truncate toward zero.
            var stIdx = (int)((x.Start - tlBegin.TotalSeconds) * tlScale);
            var enIdx = (int)(stIdx + x.Duration * tlScale);

            // A bar is skipped only when it lies entirely right of the width or left of zero. Bars
            // that are partly visible keep their full pixel extent.
            if (stIdx > ActualWidth || enIdx < 0)
            {
                continue;
            }

            // Each row index steps 10 px down from a 2 px top margin and wraps within the height
            // minus the bar; when that wrap height is zero the offset is left unwrapped.
            var t = YIndex * 10 + 2;
            // Example: YIndex 3 gives t = 32. At height 30, wrap is 22, so t becomes 10. At height
            // 8, wrap is 0 and t stays 32.
            var wrap = (int)ActualHeight - 8;
            if (wrap != 0)
            {
                t = t % wrap;
            }

            // The bar is 8 px tall, filled with FillBrush and outlined by the 1 px cached pen.
            var r = new Rect(stIdx, t, enIdx - stIdx, 8);
            drawingContext.DrawRectangle(FillBrush, _borderPen, r);
        }
    }

}
