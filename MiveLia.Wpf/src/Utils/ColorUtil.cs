using System.Windows.Media;

namespace MiveLia.Wpf.Utils;

public static class ColorUtil
{
    /// <summary>
    /// Whether two brushes paint the same: solid brushes by color, gradient brushes by their stops
    /// (offsets and colors, in order). Other brushes are equal only when they are the same object.
    /// </summary>
    public static bool IsEqual(Brush a, Brush b)
    {
        if (ReferenceEquals(a, b))
            return true;

        return (a, b) switch
        {
            (SolidColorBrush x, SolidColorBrush y) => x.Color == y.Color,
            (GradientBrush x, GradientBrush y) => x.GradientStops.Count == y.GradientStops.Count
                && x.GradientStops.Zip(y.GradientStops).All(s => s.First.Color == s.Second.Color && s.First.Offset == s.Second.Offset),
            _ => false
        };
    }
}
