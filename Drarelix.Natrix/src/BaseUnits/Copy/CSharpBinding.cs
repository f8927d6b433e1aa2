/*
 * Adds a "Core.Base.Copy" call with the given input and output buffers, never with metadata, and
 * returns the buffer the call yields.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.BaseUnits.Copy
{
	public static class CSharpBinding
	{
		public static IArrayBuffer Copy(this IFunctionScope scope, IArrayBuffer input = null, IArrayBuffer output = null)
		{
			return scope.CallFunctionUnit(addMeta: false, "Core.Base.Copy", ("input", input), ("output", output));
		}
	}
}
