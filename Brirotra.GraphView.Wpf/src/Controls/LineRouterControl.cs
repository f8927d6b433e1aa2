/*
 * Draws a connection as one straight segment between the two points, ignoring both direction
 * vectors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Represents a line router control.
	/// </summary>
	public class LineRouterControl : RouterControl
	{
		/// <inheritdoc />
		protected override Geometry CreateGeometry(Point startPoint, Point endPoint, Vector startDirection, Vector endDirection)
		{
			var geometry = new StreamGeometry() { FillRule = FillRule.EvenOdd };

			using (var context = geometry.Open())
			{
				// Unfilled and open, so only the stroke is drawn.
				context.BeginFigure(startPoint, false, false);
				context.LineTo(endPoint, true, false);

				// Disposal after return closes the context, committing the segment.
				return geometry;
			}
		}
	}
}
