// Stand-in for QuaneniaSoftware.Windows.Themes.ThemeManager (the suite's application theme switcher).
namespace QuaneniaSoftware.Windows.Themes
{
    /// <summary>
    /// Holds the name of the current theme; the stand-in applies no styles.
    /// </summary>
    public static class ThemeManager
    {
        private static string _currentTheme = "Light";

        public static event EventHandler CurrentThemeChanged;

        public static string CurrentTheme
        {
            get => _currentTheme;
            set
            {
                _currentTheme = value;
                CurrentThemeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static bool IsDarkTheme(string themeName) => themeName?.Contains("Dark", StringComparison.OrdinalIgnoreCase) == true;
    }
}
