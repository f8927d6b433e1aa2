/*
 * Draws a filled bar for the LowerValue–HigherValue window within the Minimum–Maximum span and
 * lets the user drag it sideways or reset it to the full span with a double-click. Changing any of
 * the four dependency properties re-renders the control. Pressing captures the mouse and records
 * the press position and LowerValue; each left-button move recomputes the window from those
 * recorded values, and release frees the capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveLia.Modules.DataTrack.Controls
{
    class RangeBox : Control
    {
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty HigherValueProperty = DependencyProperty.Register("HigherValue", typeof(double), typeof(RangeBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));


        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }
        public double HigherValue
        {
            get { return (double)GetValue(HigherValueProperty); }
            set { SetValue(HigherValueProperty, value); }
        }
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Values become fractions of the width; e.g. Minimum 0, Maximum 10, LowerValue 2,
            // HigherValue 7 give l 0.2 and h 0.7, a bar from 20% to 70% of ActualWidth.
            double l = (LowerValue - this.Minimum) / (this.Maximum - this.Minimum);
            double h = 1 - (this.Maximum - HigherValue) / (this.Maximum - this.Minimum);

            if (l < 0) l = 0;
            else if (l > 1) l = 1;
            if (h < 0) h = 0;
            else if (h > 1) h = 1;

            // An inverted window draws nothing; after clamping, l equal to h still draws a
            // zero-width rectangle.
            if (l > h) return;

            drawingContext.DrawRectangle(this.Foreground, null, new Rect(new Point(ActualWidth * l, 0), new Point(ActualWidth * h, ActualHeight)));
        }



        double _mouseDown, _mouseDownValue;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Mouse.Capture(this);
            _mouseDown = e.GetPosition(this).X;
            _mouseDownValue = LowerValue;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            Mouse.Capture(null);

            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            LowerValue = Minimum;
            HigherValue = Maximum;

            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging right moves the window left: the begin is the press-time LowerValue
                // minus the pointer offset scaled from pixels to value units, with the width
                // HigherValue - LowerValue kept; e.g. 100 px wide, range 0..10, press at 50 with
                // LowerValue 2, pointer at 60 gives (50-60)/100*10+2 = 1.
                var d = new global::Brirotra.ValueRange((_mouseDown - e.GetPosition(this).X) / ActualWidth * (Maximum - Minimum) + _mouseDownValue, HigherValue - LowerValue);

                // A move that would push the window past either bound is ignored entirely rather
                // than clamped, so the window stays at its last in-range position.
                if (d.End <= Maximum && d.Begin >= Minimum)
                {
                    LowerValue = d.Begin;
                    HigherValue = d.End;
                }
            }
            base.OnMouseMove(e);
        }
    }
}
