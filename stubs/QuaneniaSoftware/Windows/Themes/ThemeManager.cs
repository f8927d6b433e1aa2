// Stand-in for QuaneniaSoftware.Windows.Themes.ThemeManager (the suite's themes).
using System;

namespace QuaneniaSoftware.Windows.Themes
{
    /// <summary>
    /// Holds the application's current theme.
    /// </summary>
    public static class ThemeManager
    {
        private static string currentTheme = ThemeNames.Light;

        /// <summary>
        /// Raised after the current theme changed.
        /// </summary>
        public static event EventHandler CurrentThemeChanged;

        public static string CurrentTheme
        {
            get => currentTheme;
            set
            {
                if (currentTheme == value)
                    return;
                currentTheme = value;
                CurrentThemeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static bool IsDarkTheme(string themeName) => themeName != null && themeName.IndexOf("Dark", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// The names of the themes.
    /// </summary>
    public static class ThemeNames
    {
        public const string Light = "Light";

        public const string Dark = "Dark";
    }
}
