// Stand-in for the ambient highlighting styles and the IntelliPrompt image sets of the suite's syntax editor.
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    /// <summary>
    /// The highlighting styles that editors use unless given others.
    /// </summary>
    public class AmbientHighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly Dictionary<string, IHighlightingStyle> styles = new Dictionary<string, IHighlightingStyle>();

        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        /// <summary>
        /// Whether the styles are those for a dark editor background.
        /// </summary>
        public bool IsDarkTheme { get; set; }

        public IHighlightingStyle this[IClassificationType classificationType]
        {
            get => classificationType != null && styles.TryGetValue(classificationType.Key, out IHighlightingStyle style) ? style : null;
            set => styles[classificationType.Key] = value;
        }
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// The sets of common images.
    /// </summary>
    public enum CommonImageSet
    {
        MetroLight,
        MetroDark,
    }

    public partial class CommonImageSourceProvider
    {
        /// <summary>
        /// The image set that common images are taken from.
        /// </summary>
        public static CommonImageSet DefaultImageSet { get; set; }
    }
}
