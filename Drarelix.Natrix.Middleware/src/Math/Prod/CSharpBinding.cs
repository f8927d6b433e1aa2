/*
 * Binds the Core.Math.Prod function unit: the IFunctionScope extension sends axis, input and
 * output to CallFunctionUnit as named arguments. The IFactoryScope extension forwards through
 * OutputScope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Prod;

public static class CSharpBinding
{
    public static IArrayBuffer Prod(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Prod",
            ("axis", axis),
            ("input", input),
            ("output", output)
        );

    /// <summary>
    /// Factory-built calls always pass addMeta as true.
    /// </summary>
    public static IArrayBuffer Prod(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.Prod(axis, input: input, output: output, addMeta: true);
}
