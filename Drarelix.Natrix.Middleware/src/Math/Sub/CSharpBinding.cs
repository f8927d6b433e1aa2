/*
 * Exposes Core.Math.Sub for two IArrayReference operands a and b plus an optional output. The
 * IFactoryScope overload routes through OutputScope and forces addMeta to true.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Sub;

public static class CSharpBinding
{
    public static IArrayBuffer Sub(this IFunctionScope scope, IArrayReference a, IArrayReference b, IArrayReference? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Sub",
            ("a", a),
            ("b", b),
            ("output", output)
        );

    /// <summary>
    /// Differs from the Scale and SubIR Sub methods by taking a second array instead of a float.
    /// </summary>
    public static IArrayBuffer Sub(this IFactoryScope factory, IArrayReference a, IArrayReference b, IArrayReference? output = null)
        => factory.OutputScope.Sub(a, b, output, addMeta: true);
}
