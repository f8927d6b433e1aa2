/*
 * Defines a fixed palette of 59 colors that is built once, when the class is first touched, and
 * then shared by every reader of the list. Each entry comes from Color.FromRgb, so every color is
 * fully opaque with an alpha of 255.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    /// <summary>
    /// Static and internal, so the palette needs no instance and is reachable only from within this
    /// assembly.
    /// </summary>
    internal static class BoundingBoxColors
    {
        /// <summary>
        /// Entries keep their listed order, so an index maps to the same color as long as the field
        /// holds this list. Valid indexes run from 0 to 58, and code that maps an unbounded number
        /// onto this list has to wrap or clamp it first. The IReadOnlyList type offers no way to
        /// add, remove or replace entries through this reference.
        /// </summary>
        public static IReadOnlyList<Color> Colors =
        [
            Color.FromRgb(255, 0, 0),
            Color.FromRgb(0, 255, 0),
            Color.FromRgb(0, 0, 255),
            Color.FromRgb(255, 255, 0),
            Color.FromRgb(0, 255, 255),
            Color.FromRgb(255, 0, 255),
            Color.FromRgb(255, 165, 0),
            Color.FromRgb(128, 0, 128),
            Color.FromRgb(191, 255, 0),
            Color.FromRgb(255, 105, 180),
            Color.FromRgb(0, 128, 128),
            Color.FromRgb(165, 42, 42),
            Color.FromRgb(128, 128, 0),
            Color.FromRgb(0, 0, 128),
            Color.FromRgb(128, 0, 0),
            Color.FromRgb(128, 128, 128),
            Color.FromRgb(0, 0, 0),
            Color.FromRgb(255, 255, 255),
            Color.FromRgb(255, 215, 0),
            Color.FromRgb(192, 192, 192),
            Color.FromRgb(64, 224, 208),
            Color.FromRgb(238, 130, 238),
            Color.FromRgb(75, 0, 130),
            Color.FromRgb(255, 127, 80), 
            Color.FromRgb(250, 128, 114),
            Color.FromRgb(240, 230, 140), 
            Color.FromRgb(220, 20, 60), 
            Color.FromRgb(127, 255, 0), 
            Color.FromRgb(127, 255, 212), 
            Color.FromRgb(135, 206, 235), 
            Color.FromRgb(106, 90, 205), 
            Color.FromRgb(218, 112, 214),
            Color.FromRgb(160, 82, 45),
            Color.FromRgb(210, 105, 30), 
            Color.FromRgb(255, 99, 71), 
            Color.FromRgb(205, 133, 63),
            Color.FromRgb(221, 160, 221),
            Color.FromRgb(152, 255, 152),
            Color.FromRgb(240, 255, 255), 
            Color.FromRgb(245, 245, 220),
            Color.FromRgb(230, 230, 250),
            Color.FromRgb(255, 255, 240),
            Color.FromRgb(210, 180, 140),
            Color.FromRgb(255, 228, 181),
            Color.FromRgb(188, 143, 143),
            Color.FromRgb(70, 130, 180),
            Color.FromRgb(60, 179, 113),
            Color.FromRgb(255, 20, 147),
            Color.FromRgb(30, 144, 255),
            Color.FromRgb(178, 34, 34),
            Color.FromRgb(34, 139, 34),
            Color.FromRgb(65, 105, 225),
            Color.FromRgb(255, 140, 0),
            Color.FromRgb(199, 21, 133),
            Color.FromRgb(0, 206, 209),
            Color.FromRgb(32, 178, 170),
            Color.FromRgb(123, 104, 238),
            Color.FromRgb(189, 183, 107),
            Color.FromRgb(139, 0, 139),
        ];
    }
}
