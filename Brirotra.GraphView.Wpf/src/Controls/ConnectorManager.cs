using System;
using System.Collections.Generic;
using System.Windows;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Keeps the last known point of every connector, by connector key, and tells subscribers
	/// (the router controls) when a point moves.
	/// </summary>
	internal class ConnectorManager
	{
		private readonly Dictionary<object, Point> _points = new Dictionary<object, Point>();
		private readonly Dictionary<object, Action<Point>> _handlers = new Dictionary<object, Action<Point>>();

		/// <summary>
		/// Adds the handler for the key and returns the connector's current point, if known.
		/// </summary>
		public Point? SubscribeToConnectorPointChanged(object key, Action<Point> handler)
		{
			_handlers[key] = _handlers.GetValueOrDefault(key) + handler;
			return _points.TryGetValue(key, out var point) ? point : null;
		}

		public void UnsubscribeFromConnectorPointChanged(object key, Action<Point> handler)
		{
			var handlers = _handlers.GetValueOrDefault(key) - handler;
			if (handlers is null)
			{
				_handlers.Remove(key);
			}
			else
			{
				_handlers[key] = handlers;
			}
		}

		/// <summary>
		/// Stores the connector's new point and passes it to the key's subscribers.
		/// </summary>
		public void UpdateConnectorPoint(object key, Point point)
		{
			_points[key] = point;
			_handlers.GetValueOrDefault(key)?.Invoke(point);
		}
	}
}
