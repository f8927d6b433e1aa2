/*
 * Adds one "Core.Base.QBounds" call per buffer, each passed as the unit's input, in enumeration
 * order; the params overload forwards to the sequence overload, and each single buffer binds to
 * the private one-call overload.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.BaseUnits.QBounds
{
	public static class CSharpBinding
	{
		private static void Bounds(this IFunctionScope scope, IArrayBuffer buffer, bool addMeta = false)
		{
			scope.CallFunctionUnit(addMeta, "Core.Base.QBounds", ("input", buffer));
		}

		public static void Bounds(this IFunctionScope scope, params IArrayBuffer[] buffers)
		{
			scope.Bounds(buffers.AsEnumerable());
		}

		public static void Bounds(this IFunctionScope scope, IEnumerable<IArrayBuffer> buffers)
		{
			foreach (IArrayBuffer buffer in buffers)
			{
				scope.Bounds(buffer);
			}
		}
	}
}
