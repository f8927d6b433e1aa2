/*
 * Exposes three transform units, Core.Math.Fft.RealFft, Core.Math.Fft.Dct and
 * Core.Math.Fft.ComplexFft. Each one has an IFunctionScope extension that packs its arguments into
 * a CallFunctionUnit call and an IFactoryScope extension that forwards to it on OutputScope with
 * addMeta true. The factory overloads pass input and output positionally, so their parameter order
 * must stay aligned with the scope overloads.
 */
using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.Fft;

public static class CSharpBinding
{
    public static IArrayBuffer RealFft(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Fft.RealFft",
            ("axis", axis),
            ("input", input),
            ("output", output)
        );

    public static IArrayBuffer RealFft(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.RealFft(axis, input, output, addMeta: true);

    /// <summary>
    /// Dct is the only unit here with an extra integer, outputCount, sent as output_count after
    /// output. Callers must supply it positionally, right after axis.
    /// </summary>
    public static IArrayBuffer Dct(this IFunctionScope scope, int axis, int outputCount, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Fft.Dct",
            ("axis", axis),
            ("input", input),
            ("output", output),
            ("output_count", outputCount)
        );

    /// <summary>
    /// It forwards outputCount in the same slot the scope overload expects, ahead of the optional
    /// buffers.
    /// </summary>
    public static IArrayBuffer Dct(this IFactoryScope factory, int axis, int outputCount, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.Dct(axis, outputCount, input, output, addMeta: true);

    public static IArrayBuffer ComplexFft(this IFunctionScope scope, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Fft.ComplexFft",
            ("axis", axis),
            ("input", input),
            ("output", output)
        );

    public static IArrayBuffer ComplexFft(this IFactoryScope factory, int axis, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.ComplexFft(axis, input, output, addMeta: true);

}
