using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Brirotra.GraphView.Wpf.Panels;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Represents a container for a <see cref="NodeControl" />.
	/// </summary>
	public class NodeContainer : ContentControl
	{
		static NodeContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NodeContainer), new FrameworkPropertyMetadata(typeof(NodeContainer)));
		}

		/// <summary>
		/// Gets or sets the node that is associated with this <see cref="NodeContainer" />.
		/// </summary>
		public INodeViewModel Node
		{
			get { return GetValue(ContentProperty) as INodeViewModel; }
			set { SetValue(ContentProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeContainer" /> class.
		/// </summary>
		public NodeContainer()
		{
			LayoutUpdated += OnLayoutUpdated;
			IsVisibleChanged += OnIsVisibleChanged;

			// X and Y follow the content's Position through bindings; if the content has no
			// Position, the bindings fail quietly and the container keeps the canvas defaults.
			SetBinding(InfiniteCanvas.XProperty, new Binding("Content.Position.X") { Source = this });
			SetBinding(InfiniteCanvas.YProperty, new Binding("Content.Position.Y") { Source = this });
		}

		/// <summary>
		/// An event that gets raised when this container has been arranged in some way.
		/// </summary>
		internal event EventHandler LayoutChanged;

		private bool _isInvalidated;
		private Point _lastPoint;
		private Size _lastArrangeBounds;

		private void OnLayoutUpdated(object sender, EventArgs e)
		{
			if (_isInvalidated)
			{
				// The flag is cleared before raising the event so a handler that triggers another
				// layout pass does not re-raise it for the same change.
				_isInvalidated = false;
				LayoutChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				// A container that becomes visible reports once more on the next layout pass,
				// since its connectors may have moved while it was hidden.
				_isInvalidated = true;
			}
		}

		/// <inheritdoc />
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			var effectiveSize = base.ArrangeOverride(arrangeBounds);

			var newPoint = new Point(InfiniteCanvas.GetX(this), InfiniteCanvas.GetY(this));
			// The position is compared against the last canvas coordinates bound from the model,
			// so a node that moves without changing size still reports a layout change.
			if (newPoint.IsDifferentFrom(_lastPoint) || arrangeBounds.IsDifferentFrom(_lastArrangeBounds))
			{
				_isInvalidated = true;
			}

			_lastPoint = newPoint;
			// The stored value is the arranged size returned by the base, not the offered bounds,
			// so the next comparison is between offered bounds and the previous result.
			_lastArrangeBounds = effectiveSize;

			return effectiveSize;
		}
	}
}
