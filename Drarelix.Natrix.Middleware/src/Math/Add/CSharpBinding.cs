using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Add
{
    /// <summary>
    /// Provides bindings to call the Add unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Adds the 2 arrays element wise. (a + b)
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="a">The multi-dimensional buffer.</param>
        /// <param name="b">The multi-dimensional buffer.</param>
        /// <param name="output">The multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns>IArrayBuffer.</returns>
        public static IArrayBuffer Add(this IFactoryScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer? output = default(IArrayBuffer))
        {
            // Factory overload delegating to the output scope; the named addMeta argument avoids
            // resolving back to this method.
            return scope.OutputScope.Add(a, b, output, addMeta: true);
        }

        public static IArrayBuffer Add(this IFunctionScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer output = default(IArrayBuffer), bool addMeta = false)
        {
            // Element-wise a + b; the unit reads arguments by the names "a", "b" and "output".
            return scope.CallFunctionUnit(addMeta, "Core.Math.Add",
        ("a", a),
        ("b", b),
        ("output", output));
        }
    }
}
