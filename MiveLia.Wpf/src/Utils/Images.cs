using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// Loads images compiled as WPF resources (pack URIs).
/// </summary>
public static class Images
{
    /// <summary>
    /// Loads the image at <paramref name="path"/> from the resources of the named assembly, or of the
    /// calling assembly when no name is given, e.g. "IconsVS/Property.png" in "MiveLia.Wpf".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ImageSource FromResource(this string path, string assemblyName = null)
    {
        assemblyName ??= Assembly.GetCallingAssembly().GetName().Name;
        var image = new BitmapImage(new Uri($"pack://application:,,,/{assemblyName};component/{path.TrimStart('/')}", UriKind.Absolute));
        image.Freeze();
        return image;
    }
}
