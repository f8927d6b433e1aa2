// Stand-in for QuaneniaSoftware.Windows.Themes.SharedResourceKeys and WindowChrome (the suite's
// theme resource keys and window chrome).
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Themes
{
    public static class SharedResourceKeys
    {
        /// <summary>
        /// Looks up the plain menu item style of the current theme.
        /// </summary>
        public static readonly object MenuHeadingStyleKey = typeof(MenuItem);
    }

    /// <summary>
    /// The chrome of a window: which caption buttons it shows. The plain window frame is kept.
    /// </summary>
    public class WindowChrome
    {
        public static readonly DependencyProperty ChromeProperty = DependencyProperty.RegisterAttached(
            "Chrome", typeof(WindowChrome), typeof(WindowChrome), new PropertyMetadata(null));

        public bool HasMaximizeButton { get; set; } = true;
        public bool HasMinimizeButton { get; set; } = true;
        public bool HasRestoreButton { get; set; } = true;
        public bool HasOuterGlow { get; set; }

        public static WindowChrome GetChrome(Window window) => (WindowChrome)window.GetValue(ChromeProperty);

        public static void SetChrome(Window window, WindowChrome chrome) => window.SetValue(ChromeProperty, chrome);
    }
}
