/*
 * Private extension adding a "Core.Base.QError" call that passes the quantized buffer as input and
 * the reference buffer as expected, without metadata.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.BaseUnits.QError
{
	public static class CSharpBinding
	{
		private static void QError(this IFunctionScope scope, IArrayBuffer quantized, IArrayBuffer expected)
		{
			scope.CallFunctionUnit(addMeta: false, "Core.Base.QError", ("input", quantized), ("expected", expected));
		}
	}
}
