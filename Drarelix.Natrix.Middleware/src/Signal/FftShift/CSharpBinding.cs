/*
 * Binds Core.Math.Fft.FftShift: the IFunctionScope extension sends axis, input and output to
 * CallFunctionUnit. The IFactoryScope extension forwards to it on OutputScope with addMeta true.
 */
using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.FftShift;

public static class CSharpBinding
{
    public static IArrayBuffer FftShift(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Fft.FftShift",
            ("axis", axis),
            ("input", input),
            ("output", output)
        );

    /// <summary>
    /// This forwarding is positional; keep the parameter order in step with the scope overload.
    /// </summary>
    public static IArrayBuffer FftShift(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.FftShift(axis, input, output, addMeta: true);
}
