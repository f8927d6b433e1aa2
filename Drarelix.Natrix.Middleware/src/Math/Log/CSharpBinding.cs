using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Log
{
    /// <summary>
    /// Provides bindings to call the Log unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Overload for factory scopes: the node is built in the scope's output function, and meta
        /// info is always recorded.
        /// </summary>
        public static IArrayBuffer Log(this IFactoryScope scope, IArrayBuffer input = default(IArrayBuffer), float logBase = 10, IArrayBuffer output = default(IArrayBuffer))
        {
            // The true is positional and binds to addMeta, so the call reaches the IFunctionScope
            // overload rather than recursing into this one.
            return Log(scope.OutputScope, input, logBase, output, true);
        }

        /// <summary>
        /// Calculates the logarithm with specified base of the given array.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="input">[input] Input multi-dimensional buffer.</param>
        /// <param name="logBase">The base.</param>
        /// <param name="output">[output] Output multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns></returns>
        public static IArrayBuffer Log(this IFunctionScope scope, IArrayBuffer input = default(IArrayBuffer), float logBase = 10, IArrayBuffer output = default(IArrayBuffer), bool addMeta = false)
        {
            // Argument names must match the parameter names of the Core.Math.Log unit; the base is
            // passed as a float, default 10.
            return scope.CallFunctionUnit(addMeta, "Core.Math.Log",
        ("input", input),
        ("base", logBase),
        ("output", output));
        }
    }
}
