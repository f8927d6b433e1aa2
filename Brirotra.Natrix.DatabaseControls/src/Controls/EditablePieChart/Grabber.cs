/*
 * Provides the draggable handle for a pie delimiter. A Grabber draws a small circle on the
 * inscribed circle of its own area at Angle, filled according to its pressed, hover or passive
 * state. A left press captures the mouse. While the mouse is captured, each move computes the
 * pointer's angle from the centre and raises AngleChanged with that angle and the current one. The
 * grabber never changes Angle itself, so the handler must set it; clearing Active on the event
 * makes the grabber release the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Themes;
using Brirotra.Natrix.DatabaseControls.Utils;

namespace Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart;

public class GrabberMovedEvent : EventArgs
{
    public double NewValue { get; }
    public double OldValue { get; }
    public bool Active { get; set; }

    public GrabberMovedEvent(double newValue, double oldValue)
    {
        // Starts true, so a handler only has to clear it to veto the move.
        Active = true;
        NewValue = newValue;
        OldValue = oldValue;
    }
}

public class Grabber : ContentControl
{
    private double _angle;
    private bool _isActive;

    public double Angle
    {
        get => _angle;
        set
        {
            // Skips the redraw when the angle is unchanged.
            if (value == _angle) return;
            _angle = value;
            InvalidateVisual();
        }
    }

    public event EventHandler<GrabberMovedEvent> AngleChanged;
    public Pen Pen { get; set; }
    public Brush FillPassive { get; set; }
    public Brush FillHover { get; set; }
    public Brush FillActive { get; set; }
    public int Index { get; set; }

    public Grabber()
    {
        Pen = new Pen(Brushes.Black, 1);
        // Fills come from the theme's slider thumb brushes. A missing key or a brush that is not
        // solid leaves the fill null, and the ellipse is then drawn without fill.
        FillPassive =
            Application.Current.TryFindResource(AssetResourceKeys.SliderThumbHorizontalBackgroundNormalBrushKey) as
                SolidColorBrush;
        FillHover =
            Application.Current.TryFindResource(AssetResourceKeys.SliderThumbHorizontalBackgroundHoverBrushKey) as
                SolidColorBrush;
        FillActive =
            Application.Current.TryFindResource(AssetResourceKeys.SliderThumbHorizontalBackgroundPressedBrushKey) as
                SolidColorBrush;
    }

    public Grabber(double angle) : this()
    {
        Angle = angle;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        var center = new Vector(
            ActualWidth / 2,
            ActualHeight / 2
        );
        var radius = Math.Min(ActualWidth, ActualHeight) / 2;
        var point = Util.RadToVect(Angle) * radius + center;
        var fill = _isActive ? FillActive
            : IsMouseOver ? FillHover
            : FillPassive;
        // The handle is a circle of radius 10 centred on the edge point for Angle.
        drawingContext.DrawEllipse(fill, Pen, (Point)point, 10, 10);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_isActive && AngleChanged != null)
        {
            var position = (Vector)e.GetPosition(this);
            var center = new Vector(ActualWidth / 2, ActualHeight / 2);
            var angle = position - center;
            // Math.Atan2 gives an angle between -π and π, measured with y pointing down as in WPF
            // coordinates.
            var evt = new GrabberMovedEvent(Math.Atan2(angle.Y, angle.X), _angle);
            AngleChanged?.Invoke(this, evt);
            if (!evt.Active)
                ReleaseMousePointer();
        }

        base.OnMouseMove(e);
    }

    private void CaptureMousePointer()
    {
        _isActive = true;
        Mouse.Capture(this);
    }

    private void ReleaseMousePointer()
    {
        _isActive = false;
        Mouse.Capture(null);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        CaptureMousePointer();
        InvalidateVisual();
        base.OnMouseLeftButtonDown(e);
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ReleaseMousePointer();
        InvalidateVisual();
        base.OnMouseLeftButtonUp(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        InvalidateVisual();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Leaving drops the pressed state, so further moves raise no AngleChanged until the next
        // press.
        _isActive = false;
        InvalidateVisual();
        base.OnMouseLeave(e);
    }
}
