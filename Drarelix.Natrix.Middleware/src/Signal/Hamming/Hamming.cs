using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.Hamming;

public static class Hamming
{
    /// <summary>
    /// Return a Hamming window.
    /// The Hamming window is a taper formed by using a raised cosine with non-zero endpoints,
    /// optimized to minimize the nearest side lobe.
    /// </summary>
    public static IArrayBuffer HammingWindow(this IFunctionScope scope, IArrayBuffer? input = null, bool sym = true, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Hamming",
            ("input", input),
            ("sym", sym),
            ("output", output)
        );

    public static IArrayBuffer HammingWindow(this IFactoryScope factory, IArrayBuffer? input = null, bool sym = true, IArrayBuffer? output = null)
        => factory.OutputScope.HammingWindow(input, sym, output, addMeta: true);

    /// <summary>
    /// Uses the same divisor rule as the Hann vector. The 0.54/0.46 coefficients leave the ends at
    /// 0.08 instead of zero. For example, size 3 with sym gives 0.08, 1.0, 0.08.
    /// </summary>
    public static float[] ComputeHammingVector32(int size, bool sym)
    {
        var data = new float[size];
        var a0 = 0.54;
        var a1 = 0.46;
        for (int i = 0; i < data.Length; i++)
        {
            // The fraction runs from 0 to exactly 1 when sym, and stops one step short of 1
            // otherwise.
            var fraction = sym ? i / (double)(data.Length - 1) : i / (double)data.Length;
            data[i] = (float)(a0 - a1 * System.Math.Cos(2 * System.Math.PI * fraction));
        }

        return data;
    }
}
