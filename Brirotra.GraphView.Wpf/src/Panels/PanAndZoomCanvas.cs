/*
 * Provides the pan-and-zoom surface for the graph. OffsetX and OffsetY are added to every child's
 * position through the ArrangeOffset override, so panning re-arranges children without changing
 * their attached X and Y. Scale drives a ScaleTransform that is set as the canvas's render
 * transform, so zooming needs no layout pass. ConnectorControl reads points in this canvas's own
 * space and subtracts the offsets to get graph coordinates.
 */
using System.Windows;
using System.Windows.Media;

namespace Brirotra.GraphView.Wpf.Panels
{
	/// <summary>
	/// An <see cref="InfiniteCanvas" /> that shifts its children by <see cref="OffsetX" /> and
	/// <see cref="OffsetY" /> and scales itself by <see cref="Scale" />. Points read in this
	/// canvas's own coordinates minus the offsets are graph coordinates.
	/// </summary>
	public class PanAndZoomCanvas : InfiniteCanvas
	{
		/// <summary>
		/// Scale does not affect measure or arrange; OnScaleChanged only updates the render
		/// transform, so zooming triggers no new layout.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty =
			DependencyProperty.Register(nameof(Scale), typeof(double), typeof(PanAndZoomCanvas),
				new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnScaleChanged));

		/// <summary>
		/// The offsets do affect arrange because ArrangeOffset reads them: with OffsetX 50, a child
		/// whose X is 10 is placed at 60.
		/// </summary>
		public static readonly DependencyProperty OffsetXProperty =
			DependencyProperty.Register(nameof(OffsetX), typeof(double), typeof(PanAndZoomCanvas),
				new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty OffsetYProperty =
			DependencyProperty.Register(nameof(OffsetY), typeof(double), typeof(PanAndZoomCanvas),
				new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// This transform is kept in a field so OnScaleChanged can change the same instance in
		/// place rather than replace RenderTransform.
		/// </summary>
		private readonly ScaleTransform _scaleTransform = new ScaleTransform(1d, 1d);

		public PanAndZoomCanvas()
		{
			// The transform starts at 1,1, which matches Scale's default of 1; the change callback
			// only runs when Scale changes.
			RenderTransform = _scaleTransform;
		}

		public double Scale
		{
			get => (double)GetValue(ScaleProperty);
			set => SetValue(ScaleProperty, value);
		}

		public double OffsetX
		{
			get => (double)GetValue(OffsetXProperty);
			set => SetValue(OffsetXProperty, value);
		}

		public double OffsetY
		{
			get => (double)GetValue(OffsetYProperty);
			set => SetValue(OffsetYProperty, value);
		}

		/// <inheritdoc />
		protected override Vector ArrangeOffset => new Vector(OffsetX, OffsetY);

		private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is PanAndZoomCanvas canvas)
			{
				// Both axes get the same value, so zoom is always uniform. With a Scale of 2, the
				// canvas draws its children twice as large.
				canvas._scaleTransform.ScaleX = canvas.Scale;
				canvas._scaleTransform.ScaleY = canvas.Scale;
			}
		}
	}
}
