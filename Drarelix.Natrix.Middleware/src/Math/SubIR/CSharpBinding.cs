/*
 * Exposes Core.Math.SubIR under the name Sub, taking a float sent as argument A, an input
 * reference and an optional output. The IFactoryScope form forwards through OutputScope with
 * addMeta true.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.SubIR;

public static class CSharpBinding
{
    /// <summary>
    /// It has the same parameter list as the Scale binding's Sub; only the unit name differs.
    /// </summary>
    public static IArrayBuffer Sub(this IFunctionScope scope, float value, IArrayReference input, IArrayReference? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.SubIR",
            ("A", value),
            ("input", input),
            ("output", output)
        );

    public static IArrayBuffer Sub(this IFactoryScope factory, float value, IArrayReference input, IArrayReference? output = null)
        => factory.OutputScope.Sub(value, input, output, addMeta: true);
}
