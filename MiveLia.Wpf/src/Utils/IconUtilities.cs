using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveLia.Wpf.Utils;

public static class IconUtilities
{
    /// <summary>
    /// Converts a Windows icon to a frozen WPF image; the icon is disposed.
    /// </summary>
    public static ImageSource ToImageSource(this Icon icon)
    {
        using (icon)
        {
            var image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            image.Freeze();
            return image;
        }
    }
}
