/*
 * Extension that adds a call to the unit "Core.Base.AssertArray" in the given scope, mapping each
 * C# argument to its named parameter and returning the buffer the call yields; both tolerances
 * pass through unchanged.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.BaseUnits.Assert
{
	public static class CSharpBinding
	{
		public static IArrayBuffer AssertArray(this IFunctionScope scope, string testName, string testDescription, double maxRelativeError, double maxAbsoluteError, IArrayBuffer expected, IArrayBuffer input = null, bool addMeta = false)
		{
			return scope.CallFunctionUnit(addMeta, "Core.Base.AssertArray", ("input", input), ("test_name", testName), ("test_description", testDescription), ("expected", expected), ("max_relative_error", maxRelativeError), ("max_absolute_error", maxAbsoluteError));
		}
	}
}
