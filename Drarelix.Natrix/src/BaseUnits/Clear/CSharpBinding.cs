/*
 * Adds one "Core.Base.Clear" call per buffer, passing each as the unit's output, in the order
 * given; an empty list adds none.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.BaseUnits.Clear
{
	public static class CSharpBinding
	{
		private static void Clear(this IFunctionScope scope, IArrayBuffer buffer, bool addMeta = false)
		{
			scope.CallFunctionUnit(addMeta, "Core.Base.Clear", ("output", buffer));
		}

		public static void Clear(this IFunctionScope scope, params IArrayBuffer[] buffers)
		{
			scope.Clear(buffers.AsEnumerable());
		}

		public static void Clear(this IFunctionScope scope, IEnumerable<IArrayBuffer> buffers)
		{
			foreach (IArrayBuffer buffer in buffers)
			{
				// A single buffer binds to the private overload because it applies without params
				// expansion, so this loop does not recurse.
				scope.Clear(buffer);
			}
		}
	}
}
