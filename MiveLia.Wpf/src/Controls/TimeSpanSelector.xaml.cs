/*
 * Edits a TimeSpan through hours, minutes, seconds and milliseconds fields, a sign flag, and
 * buttons that add or subtract one unit or flip the sign. Value is the source of truth: a change
 * to it recomputes IsNeg and the four component properties. A change to a component rebuilds a
 * TimeSpan from that component plus the other parts of Value and writes it back. The loop settles
 * because WPF raises a changed callback only when the stored value differs. AllowNeg, true by
 * default, guards subtraction below zero and masks IsNeg.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Wpf.Controls;

/// <summary>
/// Interaction logic for TimeSpanSelector.xaml
/// </summary>
public partial class TimeSpanSelector
{
    /// <summary>
    /// Default is zero; its changed callback pushes the value out to IsNeg and the component
    /// properties.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(TimeSpan), typeof(TimeSpanSelector),
        new PropertyMetadata(TimeSpan.Zero, ValuePropertyChanged));

    public static readonly DependencyProperty IsNegProperty = DependencyProperty.Register(nameof(IsNeg), typeof(bool), typeof(TimeSpanSelector),
        new PropertyMetadata(false, IsNegPropertyChanged));

    public static readonly DependencyProperty AllowNegProperty = DependencyProperty.Register(nameof(AllowNeg), typeof(bool), typeof(TimeSpanSelector),
        new PropertyMetadata(true, AllowNegPropertyChanged));

    /// <summary>
    /// Holds whole hours including days, so 1 day 2 hours shows as 26.
    /// </summary>
    public static readonly DependencyProperty HoursProperty = DependencyProperty.Register(nameof(Hours), typeof(int), typeof(TimeSpanSelector),
        new PropertyMetadata(0, HoursPropertyChanged));

    public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register(nameof(Minutes), typeof(int), typeof(TimeSpanSelector),
        new PropertyMetadata(0, MinutesPropertyChanged));

    public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register(nameof(Seconds), typeof(int), typeof(TimeSpanSelector),
        new PropertyMetadata(0, SecondsPropertyChanged));

    public static readonly DependencyProperty MillisecondsProperty = DependencyProperty.Register(nameof(Milliseconds), typeof(int),
        typeof(TimeSpanSelector), new PropertyMetadata(0, MillisecondsPropertyChanged));

    public TimeSpanSelector()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each add button adds one unit to Value, and TimeSpan arithmetic does the carrying, e.g. 59 s
    /// plus 1 s becomes 1 min 0 s.
    /// </summary>
    private void OnHoursAddClick(object sender, RoutedEventArgs e)
        => Value += TimeSpan.FromHours(1);

    private void OnMinutesAddClick(object sender, RoutedEventArgs e)
        => Value += TimeSpan.FromMinutes(1);

    private void OnSecondsAddClick(object sender, RoutedEventArgs e)
        => Value += TimeSpan.FromSeconds(1);

    private void OnMillisecondsAddClick(object sender, RoutedEventArgs e)
        => Value += TimeSpan.FromMilliseconds(1);

    /// <summary>
    /// With AllowNeg false, a step that would go below zero is ignored, not clamped: at 30 min the
    /// hour button does nothing.
    /// </summary>
    private void OnHoursSubClick(object sender, RoutedEventArgs e)
    {
        if (Value < TimeSpan.FromHours(1) && !AllowNeg)
            return;

        Value -= TimeSpan.FromHours(1);
    }

    private void OnMinutesSubClick(object sender, RoutedEventArgs e)
    {
        if (Value < TimeSpan.FromMinutes(1) && !AllowNeg)
            return;

        Value -= TimeSpan.FromMinutes(1);
    }

    private void OnSecondsSubClick(object sender, RoutedEventArgs e)
    {
        if (Value < TimeSpan.FromSeconds(1) && !AllowNeg)
            return;

        Value -= TimeSpan.FromSeconds(1);
    }

    private void OnMillisecondsSubClick(object sender, RoutedEventArgs e)
    {
        if (Value < TimeSpan.FromMilliseconds(1) && !AllowNeg)
            return;

        Value -= TimeSpan.FromMilliseconds(1);
    }

    /// <summary>
    /// Negates Value; the magnitudes stay the same and IsNeg follows through
    /// OnValuePropertyChanged.
    /// </summary>
    private void ToggleSignButtonClick(object sender, RoutedEventArgs e)
    {
        Value = -Value;
    }

    // Value

    private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnValuePropertyChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
    }

    public TimeSpan Value
    {
        get => (TimeSpan)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected void OnValuePropertyChanged(TimeSpan oldValue, TimeSpan newValue)
    {
        // IsNeg must be set before the components, because each component's callback rebuilds
        // Value using IsNeg. Going from +1 h to -2 h, Hours becoming 2 rebuilds 2 h and, with
        // IsNeg already true, writes back -2 h, which matches; with the old false flag it would
        // write +2 h.
        IsNeg = newValue < TimeSpan.Zero;
        // Truncated TotalHours folds days in, e.g. 1 day 2 h 5 min gives 26, and Abs turns the
        // parts of a negative span into magnitudes.
        Hours = Math.Abs((int)newValue.TotalHours);
        Minutes = Math.Abs(newValue.Minutes);
        Seconds = Math.Abs(newValue.Seconds);
        Milliseconds = Math.Abs(newValue.Milliseconds);
    }


    // IsNeg

    private static void IsNegPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnIsNegPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    public bool IsNeg
    {
        get => (bool)GetValue(IsNegProperty);
        // The setter masks with AllowNeg, so assigning through this property keeps IsNeg false
        // when negatives are disallowed; bindings and direct SetValue calls bypass this wrapper.
        set => SetValue(IsNegProperty, value && AllowNeg);
    }

    protected void OnIsNegPropertyChanged(bool oldValue, bool newValue)
    {
    }

    // AllowNeg

    private static void AllowNegPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnAllowNegPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    public bool AllowNeg
    {
        get => (bool)GetValue(AllowNegProperty);
        set => SetValue(AllowNegProperty, value);
    }

    protected void OnAllowNegPropertyChanged(bool oldValue, bool newValue)
    {
    }

    // Hours

    private static void HoursPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnHoursPropertyChanged((int)e.OldValue, (int)e.NewValue);
    }

    public int Hours
    {
        get => (int)GetValue(HoursProperty);
        set => SetValue(HoursProperty, value);
    }

    protected void OnHoursPropertyChanged(int oldValue, int newValue)
    {
        // No days argument is passed because the hours count carries them, so 26 hours yields 1
        // day 2 h. The other parts come from Value as magnitudes and the sign is reapplied from
        // IsNeg, so a typed -3 acts like 3.
        var newTimeSpan = new TimeSpan(0, Math.Abs(newValue), Math.Abs(Value.Minutes), Math.Abs(Value.Seconds), Math.Abs(Value.Milliseconds));
        Value = IsNeg ? -newTimeSpan : newTimeSpan;
    }

    // Minutes

    private static void MinutesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnMinutesPropertyChanged((int)e.OldValue, (int)e.NewValue);
    }

    public int Minutes
    {
        get => (int)GetValue(MinutesProperty);
        set => SetValue(MinutesProperty, value);
    }

    protected void OnMinutesPropertyChanged(int oldValue, int newValue)
    {
        // Days and hours are kept from Value, and the minutes written back are capped at 59 rather
        // than carried, so entering 75 gives 59.
        var newTimeSpan = new TimeSpan(Math.Abs(Value.Days), Math.Abs(Value.Hours), Math.Min(Math.Abs(newValue), 59), Math.Abs(Value.Seconds),
            Math.Abs(Value.Milliseconds));

        Value = IsNeg ? -newTimeSpan : newTimeSpan;
    }

    // Seconds

    private static void SecondsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnSecondsPropertyChanged((int)e.OldValue, (int)e.NewValue);
    }

    public int Seconds
    {
        get => (int)GetValue(SecondsProperty);
        set => SetValue(SecondsProperty, value);
    }

    protected void OnSecondsPropertyChanged(int oldValue, int newValue)
    {
        // Same rebuild for seconds, capped at 59.
        var newTimeSpan = new TimeSpan(Math.Abs(Value.Days), Math.Abs(Value.Hours), Math.Abs(Value.Minutes), Math.Min(Math.Abs(newValue), 59),
            Math.Abs(Value.Milliseconds));

        Value = IsNeg ? -newTimeSpan : newTimeSpan;
    }

    private static void MillisecondsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TimeSpanSelector)d).OnMillisecondsPropertyChanged((int)e.OldValue, (int)e.NewValue);
    }

    public int Milliseconds
    {
        get => (int)GetValue(MillisecondsProperty);
        set => SetValue(MillisecondsProperty, value);
    }

    protected void OnMillisecondsPropertyChanged(int oldValue, int newValue)
    {
        // Same rebuild for milliseconds, capped at 999, so 1500 gives 999.
        var newTimeSpan = new TimeSpan(Math.Abs(Value.Days), Math.Abs(Value.Hours), Math.Abs(Value.Minutes), Math.Abs(Value.Seconds),
            Math.Min(Math.Abs(newValue), 999));

        Value = IsNeg ? -newTimeSpan : newTimeSpan;
    }
}
