/*
 * Binds the Core.Math.Sum function unit: the IFunctionScope extension sends axis, input and output
 * to CallFunctionUnit as named arguments. The IFactoryScope extension forwards through
 * OutputScope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Sum;

public static class CSharpBinding
{
    public static IArrayBuffer Sum(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Sum",
            ("axis", axis),
            ("input", input),
            ("output", output)
        );

    /// <summary>
    /// Factory-built calls always pass addMeta as true.
    /// </summary>
    public static IArrayBuffer Sum(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.Sum(axis, input: input, output: output, addMeta: true);
}
