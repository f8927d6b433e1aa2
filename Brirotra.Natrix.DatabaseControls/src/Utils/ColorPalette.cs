using System.Windows.Media;

namespace Brirotra.Natrix.DatabaseControls.Utils
{
    /// <summary>
    /// The fill colours of the pie chart's sectors, repeating after the last.
    /// </summary>
    public static class ColorPalette
    {
        private static readonly Color[] Colors =
        {
            Color.FromRgb(0x4E, 0x79, 0xA7), Color.FromRgb(0xF2, 0x8E, 0x2B), Color.FromRgb(0x59, 0xA1, 0x4F),
            Color.FromRgb(0xE1, 0x57, 0x59), Color.FromRgb(0x76, 0xB7, 0xB2), Color.FromRgb(0xED, 0xC9, 0x48),
        };

        public static Color GetColor(int index)
        {
            return Colors[index % Colors.Length];
        }
    }
}
