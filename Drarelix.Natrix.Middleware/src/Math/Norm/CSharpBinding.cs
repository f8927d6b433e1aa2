/*
 * Binds the Core.Math.Norm function unit to C#: the IFunctionScope extension passes input, axis
 * and output to CallFunctionUnit as named arguments. The IFactoryScope extension forwards to it
 * through OutputScope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Norm;

public static class CSharpBinding
{
    public static IArrayBuffer Norm(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Norm",
            ("input", input),
            ("axis", axis),
            ("output", output)
        );

    /// <summary>
    /// Factory-built calls always pass addMeta as true.
    /// </summary>
    public static IArrayBuffer Norm(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.Norm(axis, input: input, output: output, addMeta: true);
}
