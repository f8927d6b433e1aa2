/*
 * Turns a WPF LinearGradientBrush into an OxyPalette of a requested size. It samples the brush at
 * evenly spaced positions from 0 to 1, and each sample blends the two stops around it channel by
 * channel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using OxyPlot;

namespace MiveLia.Modules.DataTrack.Controls
{
    class OxyPlotColorHelper
    {
        /// <summary>
        /// Works on a clone so the stops inserted below never change the caller's brush. The brush
        /// needs at least one stop, because First and Last are read.
        /// </summary>
        public static OxyPalette CreateOxyPaletteFromGradientBrush(LinearGradientBrush brush, int numberOfColors)
        {
            // Clone
            brush = brush.Clone();

            // Make sure the gradient brush starts/ends with stops that cover the whole [0, 1] interval.
            if (brush.GradientStops.First().Offset > 0)
                brush.GradientStops.Insert(0, new GradientStop(brush.GradientStops.First().Color, 0));
            if (brush.GradientStops.Last().Offset < 1)
                brush.GradientStops.Add(new GradientStop(brush.GradientStops.Last().Color, 1));

            var itemList = new List<OxyColor>();
            for (int i = 0; i < numberOfColors; i++)
            {
                // Positions run evenly from 0 to 1; for 5 colours they are 0, 0.25, 0.5, 0.75 and
                // 1.
                var pos = (double)i / (numberOfColors - 1);
                var color = GetColorFromGradientBrush(brush, pos);
                itemList.Add(OxyColor.FromArgb(color.A, color.R, color.G, color.B));
            }
            return new OxyPalette(itemList);
        }

        private static Color GetColorFromGradientBrush(LinearGradientBrush brush, double position)
        {
            // Stops are sorted because the brush's own order need not follow their offsets.
            var stops = brush.GradientStops.OrderBy(gs => gs.Offset).ToArray();

            GradientStop start = stops[0], end = stops[stops.Length - 1];
            for (int i = 0; i < stops.Length - 1; i++)
            {
                // Finds the first pair of neighbouring stops that brackets the position; stops at
                // 0, 0.5 and 1 with position 0.75 pick 0.5 and 1.
                if (stops[i].Offset <= position && stops[i + 1].Offset >= position)
                {
                    start = stops[i];
                    end = stops[i + 1];
                    break;
                }
            }

            var totalLength = (end.Offset - start.Offset);
            var localLength = (position - start.Offset);
            // Continuing that example, the weight is (0.75 - 0.5) / (1 - 0.5) = 0.5, halfway
            // between the two colours.
            var localWeight = localLength / totalLength;
            
            return Lerp(start.Color, end.Color, (float)localWeight);
        }

        private static Color Lerp(Color start, Color end, float position)
        {
            // Each channel is blended and truncated to a byte; red 0 to 255 at weight 0.5 gives
            // 127.5, which becomes 127.
            var r = (byte)((start.R * (1 - position)) + (end.R * position));
            var g = (byte)((start.G * (1 - position)) + (end.G * position));
            var b = (byte)((start.B * (1 - position)) + (end.B * position));
            return Color.FromArgb((byte)((start.A * (1 - position)) + (end.A * position)), r, g, b);
        }
    }
}
