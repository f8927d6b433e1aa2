/*
 * Exposes Core.Math.Pow through two extension methods. The IFactoryScope one, declared first,
 * reroutes to the IFunctionScope one on OutputScope with addMeta true, and that one packs input,
 * exponent and output into a CallFunctionUnit call.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Pow;

/// <summary>
/// Both overloads default exponent to 10, so omitting it raises input to the tenth power.
/// </summary>
public static class CSharpBinding
{
    /// <summary>
    /// Pow (input ^ exponent) see <c>Core.Math.Pow</c>
    /// </summary>
    public static IArrayBuffer Pow(this IFactoryScope scope, IArrayBuffer? input = null, float exponent = 10, IArrayBuffer? output = null)
        => Pow(scope.OutputScope, input, exponent, output, addMeta: true);

    /// <summary>
    /// Pow (input ^ exponent) see <c>Core.Math.Pow</c>
    /// </summary>
    public static IArrayBuffer Pow(this IFunctionScope scope, IArrayBuffer? input = null, float exponent = 10, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Pow",
            ("input", input),
            ("exponent", exponent),
            ("output", output)
        );
}
