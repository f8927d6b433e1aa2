/*
 * Converts a solid brush into a lighter one by moving each RGB channel toward 255 by LightenFactor
 * and keeping alpha. Any other value returns Binding.DoNothing, which leaves the binding target
 * unchanged.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace MiveLia.Modules.ImageSession.Converters;

internal class BrushToLighterConverter : IValueConverter
{
    public double LightenFactor { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not SolidColorBrush brush)
            return Binding.DoNothing;

        double factor = Math.Max(0, Math.Min(1, LightenFactor));

        var oldColor = brush.Color;
        // The factor is clamped to 0..1, so each channel stays within a byte. R 100 at factor 0.5
        // becomes 100 + 155 × 0.5 = 177.5, which the cast truncates to 177.
        byte newR = (byte)(oldColor.R + (255 - oldColor.R) * factor);
        byte newG = (byte)(oldColor.G + (255 - oldColor.G) * factor);
        byte newB = (byte)(oldColor.B + (255 - oldColor.B) * factor);

        var newColor = Color.FromArgb(oldColor.A, newR, newG, newB);
        return new SolidColorBrush(newColor);

    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
