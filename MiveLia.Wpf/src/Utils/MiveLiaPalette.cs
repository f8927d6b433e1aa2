using System.Windows.Media;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// A named color gradient, e.g. for heat maps.
/// </summary>
public class MiveLiaPalette
{
    public string Name { get; }

    public LinearGradientBrush Brush { get; }

    /// <summary>
    /// The colors are spread evenly from offset 0 to 1, left to right.
    /// </summary>
    public MiveLiaPalette(string name, params string[] colors)
    {
        Name = name;
        var stops = new GradientStopCollection(colors.Select((c, i) =>
            new GradientStop((Color)ColorConverter.ConvertFromString(c), colors.Length == 1 ? 0 : (double)i / (colors.Length - 1))));
        Brush = new LinearGradientBrush(stops, 0.0);
        Brush.Freeze();
    }

    public override string ToString() => Name;
}

/// <summary>
/// The heat map palettes offered in pick lists, in their display order.
/// </summary>
public static class MiveLiaHeatmapColorPalettes
{
    public static MiveLiaPalette Viridis { get; } = new("Viridis", "#440154", "#3B528B", "#21908C", "#5DC963", "#FDE725");

    public static MiveLiaPalette Inferno { get; } = new("Inferno", "#000004", "#57106E", "#BC3754", "#F98E09", "#FCFFA4");

    public static MiveLiaPalette Grayscale { get; } = new("Grayscale", "#000000", "#FFFFFF");

    public static IReadOnlyList<MiveLiaPalette> All { get; } = new[] { Viridis, Inferno, Grayscale };
}
