/*
 * Provides the Core.Math.Hann unit as extension methods. It also has a helper that fills a float
 * array with Hann window values, using the symmetric or periodic denominator according to sym.
 */
using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.Hann;

public static class Hann
{
    /// <summary>
    /// Return a Hann window.
    /// The Hann window is a taper formed by using a raised cosine or sine-squared with ends that touch zero.
    /// </summary>
    public static IArrayBuffer HannWindow(this IFunctionScope scope, IArrayBuffer? input = null, bool sym = true, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Math.Hann",
            ("input", input),
            ("sym", sym),
            ("output", output)
        );

    public static IArrayBuffer HannWindow(this IFactoryScope factory, IArrayBuffer? input = null, bool sym = true, IArrayBuffer? output = null)
        => factory.OutputScope.HannWindow(input, sym, output, addMeta: true);

    /// <summary>
    /// Returns size values; size 0 yields an empty array because neither loop runs.
    /// </summary>
    public static float[] ComputeHannVector32(int size, bool sym)
    {
        var data = new float[size];
        if (sym)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Symmetric: this divides by n - 1, so both ends are 0; size 3 gives 0, 1, 0.
                data[i] = (float)(0.5 - 0.5 * System.Math.Cos(2 * System.Math.PI * i / (data.Length - 1)));
            }
        }
        else
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Periodic: this divides by n, so only the first value is 0; size 4 gives 0, 0.5,
                // 1, 0.5.
                data[i] = (float)(0.5 - 0.5 * System.Math.Cos(2 * System.Math.PI * i / data.Length));
            }
        }

        return data;
    }
}
