/*
 * Binds the Core.Math.Max function unit to C#: the IFunctionScope extension hands input, axis and
 * output to CallFunctionUnit as named arguments. The IFactoryScope extension forwards to it
 * through the factory's OutputScope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Max;

public static class CSharpBinding
{
    public static IArrayBuffer Max(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Max",
            ("input", input),
            ("axis", axis),
            ("output", output)
        );

    /// <summary>
    /// Factory-built calls always pass addMeta as true.
    /// </summary>
    public static IArrayBuffer Max(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.Max(axis, input: input, output: output, addMeta: true);
}
