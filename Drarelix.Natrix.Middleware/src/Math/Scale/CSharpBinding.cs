/*
 * Exposes Core.Math.Scale under the method name Sub. The float value is sent under the argument
 * name A alongside input and output, and the factory overload routes through OutputScope with
 * addMeta true.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Scale;

public static class CSharpBinding
{
    /// <summary>
    /// Scale (input * value) (<c>Core.Math.Scale</c>)
    /// </summary>
    public static IArrayBuffer Sub(this IFunctionScope scope, float value, IArrayReference input, IArrayReference? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Scale",
            ("A", value),
            ("input", input),
            ("output", output)
        );

    /// <summary>
    /// Its signature matches the SubIR binding's Sub, so the imported namespace decides which unit
    /// runs.
    /// </summary>
    public static IArrayBuffer Sub(this IFactoryScope factory, float value, IArrayReference input, IArrayReference? output = null)
        => factory.OutputScope.Sub(value, input, output, addMeta: true);
}
