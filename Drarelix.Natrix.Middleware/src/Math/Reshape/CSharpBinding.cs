/*
 * Exposes Core.Math.Reshape as extension methods that take the target Shape and an optional
 * IArrayReference, which is passed to the unit under the argument name input.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Reshape;

public static class CSharpBinding
{
    /// <summary>
    /// Unlike most bindings, no output argument is sent; the result is whatever CallFunctionUnit
    /// returns.
    /// </summary>
    public static IArrayBuffer Reshape(this IFunctionScope scope, Shape shape, IArrayReference? buffer = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Reshape",
            ("input", buffer),
            ("shape", shape)
        );

    public static IArrayBuffer Reshape(this IFactoryScope factory, Shape shape, IArrayReference? buffer = null)
        => factory.OutputScope.Reshape(shape, buffer, addMeta: true);
}
