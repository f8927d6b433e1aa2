using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;

#nullable enable

namespace Drarelix.Natrix.Middleware.Queues.SlidingWindow;

public static class CSharpBinding
{
    /// <summary>
    /// allocateExpected and allocateExpectedTime are counts of 4-byte elements, and 0 skips a
    /// check. They are compared with the byte sizes the unit computed, and a mismatch throws
    /// ArgumentException. For example, 256 must equal a data_buffer_byte_size of 1024. Unlike the
    /// other helpers, this one defaults to a meta layer.
    /// </summary>
    public static IArrayBuffer SlidingWindow(this IFactoryScope factory, Shape window, int stride, double bufferMultiplier = 1, int allocateExpected = 0, int allocateExpectedTime = 0, IArrayBuffer? input = null, IArrayBuffer? output = null, bool isMetaLayer = true)
            => factory.CallUnit(
                "Core.Queues.SlidingWindow",
                isMetaLayer,
                (IExpressionParser parser) =>
                {
                    // Compare actual allocation to the expected allocation, thereby ensuring that the memory assessment of the target backend
                    // is aligned with the computations embedded in the SlidingWindow function.
                    if (allocateExpected != 0)
                    {
                        // allocateExpected is given in 4-byte elements, convert it to bytes (0 disables the check)
                        allocateExpected *= 4;
                        // The cast unboxes to int, so the value must be a boxed int. A null value
                        // throws despite the "!".
                        int issued = (int)parser.GetValue("data_buffer_byte_size")!;
                        if( issued != allocateExpected)
                        {
                            throw new ArgumentException($"The computed memory usage ({issued}) do not match given one (allocateExpected={allocateExpected})");
                        }
                    }
                    if (allocateExpectedTime != 0)
                    {
                        // allocateExpectedTime is given in 4-byte elements, convert it to bytes (0 disables the check)
                        allocateExpectedTime *= 4;
                        int issued = (int)parser.GetValue("time_buffer_byte_size")!;
                        if (issued != allocateExpectedTime)
                        {
                            throw new ArgumentException($"The computed memory usage ({issued}) do not match given one (allocateExpectedTime={allocateExpectedTime})");
                        }
                    }
                },
            ("input", input),
            ("window_shape", window),
            ("stride", stride),
            ("buffer_multiplier", bufferMultiplier),
            ("output", output)
            );
}
