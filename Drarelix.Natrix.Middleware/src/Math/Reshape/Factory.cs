/*
 * Builds the result of Core.Math.Reshape by wrapping the input buffer and the requested shape in
 * an ArrayBufferView, which Build hands back through its out parameter.
 */
using System;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;

#nullable enable

namespace Drarelix.Natrix.Middleware.Math.Reshape;

public static class Factory
{
    /// <summary>
    /// Factory function for <c>Core.Math.Reshape</c>
    /// </summary>
    public static void Build(IFunctionScope scope, IArrayBuffer input, Shape shape, out IArrayBuffer output)
    {
        output = new ArrayBufferView(input, shape);
    }
}
