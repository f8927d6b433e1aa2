/*
 * Exposes the Core.Math.SubAvg unit, though it sits in a Signal namespace. The IFunctionScope
 * extension sends input, axis and output to CallFunctionUnit, and the IFactoryScope one forwards
 * through OutputScope.
 */
using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.SubAvg;

public static class CSharpBinding
{
    public static IArrayBuffer SubAvg(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.SubAvg",
            ("input", input),
            ("axis", axis),
            ("output", output)
        );

    /// <summary>
    /// Factory-built calls always pass addMeta as true.
    /// </summary>
    public static IArrayBuffer SubAvg(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.SubAvg(axis, input: input, output: output, addMeta: true);
}
