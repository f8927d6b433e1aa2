/*
 * Draws a pie of SetViewModel shares whose dividing angles can be dragged, and writes the new
 * shares back to the view models. Assigning Sets rebuilds four index-aligned lists: the source
 * sets, one sector and one label per set, and one Grabber whose angle is the start of that set's
 * sector. Each grabber drag arrives in OnMoved. OnMoved rejects moves that would cross another
 * grabber or jump more than a quarter turn, sets the delimiter and moves neighbouring delimiters
 * that come closer than MinRadians. It then calls UpdateSource and UpdateLabels in that order.
 * UseOneTimeTargetSizeFactor chooses whether drags write TargetSizeFactor or
 * OneTimeTargetSizeFactor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra.Natrix.DatabaseControls.Utils;
using Brirotra.Natrix.DatabaseControls.ViewModels;

namespace Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart;

public partial class EditablePieChart : UserControl
{
    /// <summary>
    /// Smallest gap OnMoved keeps between neighbouring delimiters: one hundredth of Util.TwoPi, so
    /// a drag cannot squeeze a sector below about 1%.
    /// </summary>
    public const double MinRadians = Util.TwoPi / 100;

    /// <summary>
    /// Only assigning a new Sets value rebuilds the chart; the class never subscribes to changes
    /// inside the collection.
    /// </summary>
    public static readonly DependencyProperty SetsProperty = DependencyProperty.Register(
        nameof(Sets),
        typeof(IEnumerable<SetViewModel>),
        typeof(EditablePieChart),
        new PropertyMetadata(SetsPropertyChanged));

    public IEnumerable<SetViewModel> Sets
    {
        get => (IEnumerable<SetViewModel>)GetValue(SetsProperty);
        set => SetValue(SetsProperty, value);
    }

    private static void SetsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((EditablePieChart)d).SetsPropertyChanged((IEnumerable<SetViewModel>)e.NewValue);
    }

    /// <summary>
    /// Index of the set whose grabber was dragged last; UpdateLabels gives that label whatever
    /// percentage keeps the shown total at 100.
    /// </summary>
    private int _activeIndex;
    /// <summary>
    /// _labels, _sectors, _source and _grabbers are index-aligned: entry i of each belongs to set
    /// i, and every helper below indexes them with the same number.
    /// </summary>
    private List<TextBlock> _labels;
    private List<SectorElement> _sectors;
    private List<SetViewModel> _source;
    private List<Grabber> _grabbers;

    public EditablePieChart()
    {
        InitializeComponent();
    }

    private void SetsPropertyChanged(IEnumerable<SetViewModel> data)
    {
        RebuildContent(data);
    }

    private void RebuildContent(IEnumerable<SetViewModel> items)
    {
        // A null Sets gives an empty chart, and the copied list fixes the order that the other
        // lists follow.
        _source = items?.ToList() ?? new List<SetViewModel>();
        _activeIndex = 0;
        _sectors = [];
        _labels = [];
        _grabbers = [];

        // Each rebuild resets the one-time factors to the stored targets, so one-time edits start
        // from the stored shares.
        foreach (var i in _source) i.OneTimeTargetSizeFactor = i.TargetSizeFactor;
        // Start angle of each sector; for example, factors 1, 1, 2 give 0, π/2 and π.
        var radians = ConvertToRadians(_source.Select(x => x.TargetSizeFactor).ToList()).ToList();
        for (var n = 0; n < _source.Count; n++)
        {
            var current = Util.ModFloor(n, _source.Count);
            var next = Util.ModFloor(n + 1, _source.Count);

            var label = new TextBlock
            {
                Text = _source[current].Name,
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
            _labels.Add(label);
            // The sector runs from this set's start angle to the next set's start angle, so
            // consecutive sectors share a boundary.
            var element = new SectorElement(radians[current], radians[next])
            {
                Fill = new SolidColorBrush(ColorPalette.GetColor(n))
            };
            // The label is placed by margin at the point the sector reports, so it follows the
            // sector when its angles change.
            element.TextLocationChanged += (s, e) => { label.Margin = new Thickness(e.Point.X, e.Point.Y, 0, 0); };
            _sectors.Add(element);

            // Grabber n sits on the start of sector n, and Index lets OnMoved tell which delimiter
            // is being dragged.
            var grabber = new Grabber(radians[current]) { Index = current };
            grabber.AngleChanged += OnMoved;
            _grabbers.Add(grabber);
        }

        // Sectors are added first and grabbers last, so grabbers are drawn above the sectors and
        // labels and receive the mouse there.
        Grid.Children.Clear();
        foreach (var element in _sectors) Grid.Children.Add(element);
        foreach (var label in _labels) Grid.Children.Add(label);
        foreach (var grabber in _grabbers) Grid.Children.Add(grabber);

        // UpdateLabels indexes _labels[_activeIndex], which would fail on an empty list.
        if (_source.Count > 0) UpdateLabels();
    }

    private void OnMoved(object sender, GrabberMovedEvent e)
    {
        _activeIndex = ((Grabber)sender).Index;
        // These are the grabbers with the smallest and largest distance, skipping the dragged one.
        // If they differ between the old and new angle, the drag would pass another grabber, so it
        // is vetoed and the Grabber releases the mouse.
        var oldClosest = GetClosest(e.OldValue, _activeIndex);
        var newClosest = GetClosest(e.NewValue, _activeIndex);
        if (oldClosest.negative != newClosest.negative || oldClosest.positive != newClosest.positive)
        {
            e.Active = false;
            return;
        }

        var diff = Util.RadDiff(e.OldValue, e.NewValue);
        // Makes the step signed: a RadDiff above π is read as a move the other way, so 3π/2
        // becomes -π/2.
        if (diff > Math.PI) diff -= Util.TwoPi;
        if (Math.Abs(diff) > Math.PI / 2)
        {
            e.Active = false;
            return;
        }

        SetDelimiter(_activeIndex, e.NewValue);
        // Walks away from the dragged delimiter in the direction given by the sign of diff. When
        // two consecutive delimiters are closer than MinRadians, the farther one is shifted by
        // -diff, so a squeezed gap passes the step on to the next delimiter.
        for (var i = 0; i < _source.Count; i++)
        {
            int toIndex = _activeIndex, fromIndex = _activeIndex;
            double dist;
            if (diff < 0)
            {
                toIndex += i;
                fromIndex += i + 1;
                dist = Util.RadDiff(GetDelimiter(fromIndex), GetDelimiter(toIndex));
            }
            else
            {
                toIndex -= i;
                fromIndex -= i + 1;
                dist = Util.RadDiff(GetDelimiter(toIndex), GetDelimiter(fromIndex));
            }

            if (dist < MinRadians) SetDelimiter(fromIndex, GetDelimiter(fromIndex) - diff);
        }

        // UpdateSource must run before UpdateLabels, because UpdateLabels reads the factors it
        // writes.
        UpdateSource();
        UpdateLabels();
    }

    /// <summary>
    /// ResetItems is used in the exceptional <em>overfitted</em> case, where the sectors do not cover 100%.
    /// This may happen in a round off error scenario, but most likely cause is a programming error.
    /// </summary>
    private void ResetItems()
    {
        var radians = ConvertToRadians(_source.Select(x => x.TargetSizeFactor).ToList()).ToList();
        for (var i = 0; i < _source.Count; i++) SetDelimiter(i, radians[i]);
    }

    /// <summary>
    /// Returns the grabbers with the smallest and largest Util.RadDiff from angle, ignoring except.
    /// Ties go to the higher index because of &lt;= and &gt;=, and with no other grabber both
    /// results are -1.
    /// </summary>
    private (int negative, int positive) GetClosest(double angle, int except = -1)
    {
        var minDist = double.MaxValue;
        var minIndex = -1;
        var maxDist = double.MinValue;
        var maxIndex = -1;
        for (var i = 0; i < _source.Count; i++)
        {
            if (i == except) continue;
            var temp = Util.RadDiff(_grabbers[i].Angle, angle);
            if (temp <= minDist)
            {
                minDist = temp;
                minIndex = i;
            }

            if (temp >= maxDist)
            {
                maxDist = temp;
                maxIndex = i;
            }
        }

        return (minIndex, maxIndex);
    }

    private void UpdateSource()
    {
        // Fraction of the circle covered by all sectors; if it is off 1 by more than 0.01, the
        // delimiters are restored from TargetSizeFactor and nothing is written back.
        var overfitted =
            _sectors.Sum(x => Util.RadDiff(x.End, x.Start) / Util.TwoPi);
        if (Math.Abs(overfitted - 1) > 0.01)
        {
            ResetItems();
            return;
        }

        for (var i = 0; i < _sectors.Count; ++i)
        {
            var size = Util.RadDiff(_sectors[i].End, _sectors[i].Start) / Util.TwoPi;
            // With UseOneTimeTargetSizeFactor set, the sector's fraction goes only to
            // OneTimeTargetSizeFactor and TargetSizeFactor is left alone.
            if (!UseOneTimeTargetSizeFactor)
                _source[i].TargetSizeFactor = size;
            else
                _source[i].OneTimeTargetSizeFactor = size;

            overfitted += size;
        }
    }

    /// <summary>
    /// Delimiter index is the start of sector index, the end of the sector before it and the angle
    /// of grabber index. All three are set together so sectors and grabbers stay in step. Indexes
    /// go through Util.ModFloor because OnMoved passes values past either end of the lists.
    /// </summary>
    private void SetDelimiter(int index, double rad)
    {
        var c = Util.ModFloor(index, _source.Count);
        var p = Util.ModFloor(index - 1, _source.Count);
        _sectors[c].Start = rad;
        _sectors[p].End = rad;
        _grabbers[c].Angle = rad;
    }

    /// <summary>
    /// Reads a delimiter back from its grabber's angle, normalised with Util.RadNorm.
    /// </summary>
    private double GetDelimiter(int index)
    {
        var i = Util.ModFloor(index, _source.Count);
        return Util.RadNorm(_grabbers[i].Angle);
    }

    private void UpdateLabels()
    {
        // Each set's percentage is rounded, and the active set shows 100 minus the others so the
        // labels add up to 100. For example, three equal thirds show 33, 33 and 34 on the active
        // one.
        const int safeVal = 100;
        var activeVal = safeVal;

        for (var i = 0; i < _sectors.Count; ++i)
        {
            var factor =
                (int)Math.Round((UseOneTimeTargetSizeFactor
                        ? _source[i].OneTimeTargetSizeFactor
                        : _source[i].TargetSizeFactor)
                    * 100);
            if (i != _activeIndex) activeVal -= factor;
            _labels[i].Text = $"{_source[i].Name.Capitalize()}\n{factor} %";
        }

        _labels[_activeIndex].Text = $"{_source[_activeIndex].Name.Capitalize()}\n{activeVal} %";
    }

    /// <summary>
    /// Yields one start angle per value: the offset, then running sums of every value except the
    /// last, scaled to a full turn. For 1, 1, 2 the total is 4 and the output is 0, π/2, π. An
    /// empty input still yields the offset.
    /// </summary>
    private static IEnumerable<double> ConvertToRadians(ICollection<double> values, double offset = 0.0)
    {
        var total = values.Sum();
        var valueAggregate = offset;
        yield return valueAggregate;

        foreach (var x in values.Take(values.Count - 1))
        {
            var value = valueAggregate + x * Util.TwoPi / total;
            yield return value;
            valueAggregate = value;
        }
    }
    /// <summary>
    /// Has no change callback, so toggling it leaves the labels unchanged until the next drag or
    /// rebuild.
    /// </summary>
    public static readonly DependencyProperty UseOneTimeTargetSizeFactorProperty = DependencyProperty.Register(
        nameof(UseOneTimeTargetSizeFactor),
        typeof(bool),
        typeof(EditablePieChart),
        new PropertyMetadata(false));

    public bool UseOneTimeTargetSizeFactor
    {
        get => (bool)GetValue(UseOneTimeTargetSizeFactorProperty);
        set => SetValue(UseOneTimeTargetSizeFactorProperty, value);
    }
}
