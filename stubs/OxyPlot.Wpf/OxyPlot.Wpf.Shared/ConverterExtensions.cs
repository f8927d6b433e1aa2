// Stand-in for OxyPlot.Wpf.ConverterExtensions (OxyPlot.Wpf.Shared package): the conversions used.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this Color color) => OxyColor.FromArgb(color.A, color.R, color.G, color.B);

        public static ScreenPoint ToScreenPoint(this Point point) => new ScreenPoint(point.X, point.Y);

        public static OxyMouseButton Convert(this MouseButton button) => button switch
        {
            MouseButton.Left => OxyMouseButton.Left,
            MouseButton.Middle => OxyMouseButton.Middle,
            MouseButton.Right => OxyMouseButton.Right,
            MouseButton.XButton1 => OxyMouseButton.XButton1,
            MouseButton.XButton2 => OxyMouseButton.XButton2,
            _ => OxyMouseButton.None
        };

        public static OxyModifierKeys GetModifiers()
        {
            var modifiers = OxyModifierKeys.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) modifiers |= OxyModifierKeys.Shift;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) modifiers |= OxyModifierKeys.Control;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) modifiers |= OxyModifierKeys.Alt;
            if ((Keyboard.Modifiers & ModifierKeys.Windows) != 0) modifiers |= OxyModifierKeys.Windows;
            return modifiers;
        }

        public static OxyMouseDownEventArgs ToMouseDownEventArgs(this MouseButtonEventArgs e, IInputElement relativeTo)
            => new OxyMouseDownEventArgs
            {
                ChangedButton = e.ChangedButton.Convert(),
                ClickCount = e.ClickCount,
                Position = e.GetPosition(relativeTo).ToScreenPoint(),
                ModifierKeys = GetModifiers()
            };

        public static OxyMouseEventArgs ToMouseReleasedEventArgs(this MouseButtonEventArgs e, IInputElement relativeTo)
            => new OxyMouseEventArgs { Position = e.GetPosition(relativeTo).ToScreenPoint(), ModifierKeys = GetModifiers() };

        public static OxyMouseEventArgs ToMouseEventArgs(this MouseEventArgs e, IInputElement relativeTo)
            => new OxyMouseEventArgs { Position = e.GetPosition(relativeTo).ToScreenPoint(), ModifierKeys = GetModifiers() };

        public static OxyMouseWheelEventArgs ToMouseWheelEventArgs(this MouseWheelEventArgs e, IInputElement relativeTo)
            => new OxyMouseWheelEventArgs { Delta = e.Delta, Position = e.GetPosition(relativeTo).ToScreenPoint(), ModifierKeys = GetModifiers() };

        /// <summary>
        /// PageUp and PageDown are mapped by hand. Every other key is matched to an OxyKey member
        /// by its enum name, so a WPF key with no OxyKey member of the same name gives Unknown;
        /// OxyPlot's own converter maps each key case by case instead.
        /// </summary>
        public static OxyKey Convert(this Key key) => key switch
        {
            // Prior/Next share their values with PageUp/PageDown, so the name alone is not reliable.
            Key.PageUp => OxyKey.PageUp,
            Key.PageDown => OxyKey.PageDown,
            _ => Enum.TryParse<OxyKey>(key.ToString(), out var oxyKey) ? oxyKey : OxyKey.Unknown
        };
    }
}
