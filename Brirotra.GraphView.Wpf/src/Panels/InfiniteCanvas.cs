using System;
using System.Windows;
using System.Windows.Controls;

namespace Brirotra.GraphView.Wpf.Panels
{
	/// <summary>
	/// A panel that places each child at its <see cref="XProperty" /> and <see cref="YProperty" />,
	/// with no bounds: children may sit at negative or far-away coordinates.
	/// </summary>
	public class InfiniteCanvas : Panel
	{
		public static readonly DependencyProperty XProperty =
			DependencyProperty.RegisterAttached("X", typeof(double), typeof(InfiniteCanvas),
				new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		public static readonly DependencyProperty YProperty =
			DependencyProperty.RegisterAttached("Y", typeof(double), typeof(InfiniteCanvas),
				new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		public static double GetX(UIElement element) => (double)element.GetValue(XProperty);

		public static void SetX(UIElement element, double value) => element.SetValue(XProperty, value);

		public static double GetY(UIElement element) => (double)element.GetValue(YProperty);

		public static void SetY(UIElement element, double value) => element.SetValue(YProperty, value);

		/// <summary>
		/// The offset added to every child's position when it is arranged.
		/// </summary>
		protected virtual Vector ArrangeOffset => new Vector();

		/// <inheritdoc />
		protected override Size MeasureOverride(Size availableSize)
		{
			var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(infinite);
			}

			// The canvas takes whatever space it is given and no more.
			return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
				double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
		}

		/// <inheritdoc />
		protected override Size ArrangeOverride(Size finalSize)
		{
			var offset = ArrangeOffset;
			foreach (UIElement child in InternalChildren)
			{
				var x = GetX(child);
				var y = GetY(child);
				child.Arrange(new Rect(new Point((double.IsNaN(x) ? 0 : x) + offset.X, (double.IsNaN(y) ? 0 : y) + offset.Y), child.DesiredSize));
			}

			return finalSize;
		}
	}
}
