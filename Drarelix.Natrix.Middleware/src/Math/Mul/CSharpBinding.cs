/*
 * Exposes Core.Math.Mul as a pair of extension methods. The IFactoryScope form delegates to the
 * IFunctionScope form on the factory's OutputScope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Mul;

public static class CSharpBinding
{
    /// <summary>
    /// Mul (a * b) (<c>Core.Math.Mul</c>)
    /// </summary>
    public static IArrayBuffer Mul(this IFunctionScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Mul",
            ("a", a),
            ("b", b),
            ("output", output)
        );

    /// <summary>
    /// Forces addMeta to true, so a factory call differs from a scope call only in that flag and in
    /// using OutputScope.
    /// </summary>
    public static IArrayBuffer Mul(this IFactoryScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer? output = null)
        => Mul(scope.OutputScope, a, b, output, addMeta: true);
}
