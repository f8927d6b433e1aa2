using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Argmax
{
    /// <summary>
    /// Provides bindings to call the Argmax unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Calculates the Argmax of the given array along with axis.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="input">[input] Input multi-dimensional buffer.</param>
        /// <param name="axis">The axis along which the maximum index are computed.</param>
        /// <param name="output">[output] Output multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns></returns>
        public static IArrayBuffer Argmax(this IFunctionScope scope, int axis, IArrayBuffer input = default(IArrayBuffer), IArrayBuffer output = default(IArrayBuffer), bool addMeta = false)
        {
            // Axis selects the dimension along which the index of the maximum is taken; its range
            // is not checked here.
            return scope.CallFunctionUnit(addMeta, "Core.Math.Argmax",
        ("input", input),
        ("axis", axis),
        ("output", output));
        }

        /// <summary>
        /// Factory overload for argmax, building in the output scope with meta info enabled.
        /// </summary>
        public static IArrayBuffer Argmax(this IFactoryScope factory, int axis, IArrayBuffer? input = default(IArrayBuffer), IArrayBuffer? output = default(IArrayBuffer))
        {
            // Named addMeta picks the function-scope overload, avoiding recursion into this
            // method.
            return factory.OutputScope.Argmax(axis, input, output, addMeta: true);
        }
    }
}
