using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.AddI
{
    /// <summary>
    /// Provides bindings to call the AddI unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Adds a value to the given array element wise.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="a">Value to add.</param>
        /// <param name="b">[input] Multi-dimensional buffer.</param>
        /// <param name="output">[output] Multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns></returns>
        public static IArrayBuffer AddI(this IFactoryScope scope, double a, IArrayBuffer? b = default(IArrayBuffer), IArrayBuffer? output = default(IArrayBuffer))
        {
            // The scalar is passed as a double; meta info is always recorded on factory calls.
            return scope.OutputScope.AddI(a, b, output, addMeta: true);
        }

        public static IArrayBuffer AddI(this IFunctionScope scope, double a, IArrayBuffer? b = default(IArrayBuffer), IArrayBuffer? output = default(IArrayBuffer), bool addMeta = false)
        {
            // The unit expects the scalar under "A" and the buffer under "input", not under the C#
            // parameter names a and b.
            return scope.CallFunctionUnit(addMeta, "Core.Math.AddI",
        ("A", a),
        ("input", b),
        ("output", output));
        }
    }
}
