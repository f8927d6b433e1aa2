using System;
using System.Windows;
using System.Windows.Controls;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Brirotra.GraphView.Wpf.Panels;
using Point = System.Windows.Point;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Represents a connector of a node. It reports its centre, in graph coordinates, to the graph
	/// control's connector manager whenever its node is arranged.
	/// </summary>
	public class ConnectorControl : Control
	{
		public static readonly DependencyProperty ConnectorProperty =
			DependencyProperty.Register(nameof(Connector), typeof(IConnectorViewModel), typeof(ConnectorControl),
				new FrameworkPropertyMetadata(null, OnConnectorChanged));

		private GraphControl _graphControl;
		private NodeContainer _nodeContainer;

		static ConnectorControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectorControl), new FrameworkPropertyMetadata(typeof(ConnectorControl)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorControl" /> class.
		/// </summary>
		public ConnectorControl()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		/// <summary>
		/// Gets or sets the connector shown by this control.
		/// </summary>
		public IConnectorViewModel Connector
		{
			get { return (IConnectorViewModel)GetValue(ConnectorProperty); }
			set { SetValue(ConnectorProperty, value); }
		}

		/// <summary>
		/// The centre of this control in graph coordinates, or null while it is not on a canvas.
		/// </summary>
		public Point? GetCenterPosition()
		{
			var canvas = this.TryFindParent<PanAndZoomCanvas>();
			if (canvas is null || !canvas.IsAncestorOf(this))
			{
				return null;
			}

			var center = TransformToAncestor(canvas).Transform(new Point(ActualWidth * .5, ActualHeight * .5));
			return center.OffsettedBy(-canvas.OffsetX, -canvas.OffsetY);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			OnUnloaded(sender, e);
			_graphControl = this.TryFindParent<GraphControl>();
			_nodeContainer = this.TryFindParent<NodeContainer>();
			if (_nodeContainer is not null)
			{
				_nodeContainer.LayoutChanged += OnNodeLayoutChanged;
			}

			Dispatcher.BeginInvoke(new Action(UpdateConnectorPoint), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_nodeContainer is not null)
			{
				_nodeContainer.LayoutChanged -= OnNodeLayoutChanged;
			}

			_nodeContainer = null;
			_graphControl = null;
		}

		private void OnNodeLayoutChanged(object sender, EventArgs e)
		{
			UpdateConnectorPoint();
		}

		private static void OnConnectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ConnectorControl control)
			{
				control.UpdateConnectorPoint();
			}
		}

		private void UpdateConnectorPoint()
		{
			if (_graphControl is { } graphControl && Connector is { ConnectorKey: { } key } && GetCenterPosition() is { } point)
			{
				graphControl.ConnectorManager.UpdateConnectorPoint(key, point);
			}
		}
	}
}
