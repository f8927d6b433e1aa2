using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Average
{
    /// <summary>
    /// Provides bindings to call the Average unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Calculates the average of the given array.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="axis">The axis along which the means are computed.</param>
        /// <param name="input">[input] Input multi-dimensional buffer.</param>
        /// <param name="output">[output] Output multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns></returns>
        public static IArrayBuffer Average(this IFunctionScope scope, int axis, IArrayReference input = default(IArrayReference), IArrayReference output = default(IArrayReference), bool addMeta = false)
        {
            // Axis is passed as given; any bounds check on it is left to the Average unit.
            return scope.CallFunctionUnit(addMeta, "Core.Math.Average",
        ("axis", axis),
        ("input", input),
        ("output", output));
        }

        /// <summary>
        /// Factory overload: same unit, built in the output scope with meta info always added.
        /// </summary>
        public static IArrayBuffer Average(this IFactoryScope factory, int axis, IArrayReference? input = default(IArrayReference), IArrayReference? output = default(IArrayReference))
        {
            // Named addMeta keeps overload resolution on the IFunctionScope method instead of this
            // one.
            return factory.OutputScope.Average(axis, input, output, addMeta: true);
        }
    }
}
