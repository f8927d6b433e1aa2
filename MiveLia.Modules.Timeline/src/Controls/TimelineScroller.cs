/*
 * Links a horizontal scrollbar to a Viewport inside a TotalRange, with both handled in seconds. A
 * change to either property calls UpdateScale, which copies the range into the scrollbar's Minimum
 * and Maximum and the viewport's Begin and Length into Value and ViewportSize. Scrolling or
 * left-clicking the scrollbar writes a new Viewport back. That write runs UpdateScale again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotra;

namespace MiveLia.Modules.Timeline.Controls
{
    /// <summary>
    /// The scrolling column. The viewport can be changed by this control.
    /// </summary>
    internal partial class TimelineScroller : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineScroller"/> class.
        /// </summary>
        public TimelineScroller()
        {
            this.InitializeComponent();
        }

        #region *** Dependency properties ***

        /// <summary>
        /// Identifies the <see cref="TotalRange" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TotalRangeProperty =
            DependencyProperty.Register(
                nameof(TotalRange),
                typeof(TimeInterval),
                typeof(TimelineScroller),
                new PropertyMetadata(TimeInterval.Zero, TotalDurationPropertyChanged));

        public TimeInterval TotalRange
        {
            get => (TimeInterval)this.GetValue(TotalRangeProperty);
            set => this.SetValue(TotalRangeProperty, value);
        }

        private static void TotalDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineScroller control = (TimelineScroller)d;
            control.UpdateScale();
        }

        /// <summary>
        /// Identifies the <see cref="Viewport"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(TimelineScroller),
                new PropertyMetadata(TimeInterval.Zero, ViewportPropertyChanged));

        private static void ViewportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineScroller control = (TimelineScroller)d;
            control.UpdateScale();
        }

        public TimeInterval Viewport
        {
            get => (TimeInterval)this.GetValue(ViewportProperty);
            set => this.SetValue(ViewportProperty, value);
        }
        #endregion

        #region *** Methods ***

        private void UpdateScale()
        {
            // Minimum and Maximum are set before Value, so ScrollBar coerces Value against the new
            // range.
            this.scrollbar.Minimum = this.TotalRange.Begin.TotalSeconds;
            this.scrollbar.Maximum = this.TotalRange.End.TotalSeconds;
            this.scrollbar.Value = this.Viewport.Begin.TotalSeconds;
            this.scrollbar.ViewportSize = this.Viewport.Length.TotalSeconds;
        }

        #endregion

        #region *** Evenhandling ***

        private void OnScrollbarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The click is taken as a fraction of the scrollbar's full width: x 50 on a 200 px
                // bar over a range of 0 to 100 s gives 0.25, so Begin becomes 25 s while the
                // Length is kept.
                double relative = e.GetPosition(this.scrollbar).X / this.scrollbar.ActualWidth;
                this.Viewport = new TimeInterval(relative * this.TotalRange.Length + this.TotalRange.Begin, this.Viewport.Length);
            }
        }

        private void OnScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // e.NewValue and ViewportSize are seconds and become the new Begin and Length; setting
            // Viewport calls UpdateScale, which writes the same values back to the scrollbar.
            Viewport = new TimeInterval(e.NewValue, scrollbar.ViewportSize);
        }

        #endregion
    }
}
