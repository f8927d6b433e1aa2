using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Brirotra.GraphView.Wpf.Internal.Extensions
{
	/// <summary>
	/// Helpers for points, freezables, the visual tree and hit testing.
	/// </summary>
	internal static class Extensions
	{
		public static Api.Point ToViewModelPoint(this Point point) => new Api.Point(point.X, point.Y);

		public static Api.Vector ToViewModelVector(this Vector vector) => new Api.Vector(vector.X, vector.Y);

		public static Point OffsettedBy(this Point point, double x, double y) => new Point(point.X + x, point.Y + y);

		public static bool IsDifferentFrom(this Point a, Point b) => !a.X.Equals(b.X) || !a.Y.Equals(b.Y);

		public static bool IsDifferentFrom(this Size a, Size b) => !a.Width.Equals(b.Width) || !a.Height.Equals(b.Height);

		/// <summary>
		/// Freezes the object when it can be frozen and returns it.
		/// </summary>
		public static T Frozen<T>(this Freezable freezable) where T : Freezable
		{
			if (freezable.CanFreeze)
			{
				freezable.Freeze();
			}

			return (T)freezable;
		}

		/// <summary>
		/// Walks up the visual tree (the logical tree where there is no visual parent) to the
		/// first ancestor of type T.
		/// </summary>
		public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
		{
			var current = GetParent(child);
			while (current is not null)
			{
				if (current is T found)
				{
					return found;
				}

				current = GetParent(current);
			}

			return null;
		}

		private static DependencyObject GetParent(DependencyObject child)
		{
			if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
			{
				return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
			}

			return LogicalTreeHelper.GetParent(child);
		}

		private static T FindMatch<T>(DependencyObject hit, Func<T, bool> predicate) where T : UIElement
		{
			for (var current = hit; current is not null; current = GetParent(current))
			{
				if (current is T found && (predicate is null || predicate(found)))
				{
					return found;
				}
			}

			return null;
		}

		/// <summary>
		/// The topmost element of type T at the point, or one of its ancestors, that passes the
		/// predicate.
		/// </summary>
		public static T HitTest<T>(this Visual visual, Point point, Func<T, bool> predicate = null) where T : UIElement
		{
			T result = null;
			VisualTreeHelper.HitTest(visual, null, hit =>
			{
				var found = FindMatch(hit.VisualHit, predicate);
				if (found is not null)
				{
					result = found;
					return HitTestResultBehavior.Stop;
				}

				return HitTestResultBehavior.Continue;
			}, new PointHitTestParameters(point));
			return result;
		}

		/// <summary>
		/// Every distinct element of type T inside the geometry that passes the predicate.
		/// </summary>
		public static IList<T> HitTest<T>(this Visual visual, Geometry geometry, Func<T, bool> predicate = null) where T : UIElement
		{
			var results = new List<T>();
			VisualTreeHelper.HitTest(visual, null, hit =>
			{
				var found = FindMatch(hit.VisualHit, predicate);
				if (found is not null && !results.Contains(found))
				{
					results.Add(found);
				}

				return HitTestResultBehavior.Continue;
			}, new GeometryHitTestParameters(geometry));
			return results;
		}
	}
}
