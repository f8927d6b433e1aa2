using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Middleware.Math.DotT
{
    /// <summary>
    /// Provides bindings to call the Dot unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Calculates the transpose dot product (matrix modification) of 2 arrays.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="a">Parameter a (matrix - first dimension is the features)</param>
        /// <param name="b">Parameter b (matrix or vector)</param>
        /// <param name="output">Output multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns>IArrayBuffer.</returns>
        public static IArrayBuffer DotT(this IFunctionScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer output = default(IArrayBuffer), bool addMeta = false)
        {
            // The unit receives the arguments under the names "a", "b" and "output"; a is the
            // matrix whose first dimension holds the features.
            return scope.CallFunctionUnit(addMeta, "Core.Math.DotT",
        ("a", a),
        ("b", b),
        ("output", output));
        }
    }
}
