using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Clip
{
    /// <summary>
    /// Provides bindings to call the Clip unit via asynchronous (IAsync) interface.
    /// </summary>
    public static class CSharpBinding
    {
        /// <summary>
        /// Clips the values in the given array element wise.
        /// </summary>
        /// <param name="scope">The Function scope.</param>
        /// <param name="min">Min value for clipping.</param>
        /// <param name="max">Max value for clipping.</param>
        /// <param name="input">[input] Multi-dimensional buffer.</param>
        /// <param name="output">[output] Multi-dimensional buffer.</param>
        /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
        /// <returns></returns>
        public static IArrayBuffer Clip(this IFunctionScope scope, float min = float.MinValue, float max = float.MaxValue, IArrayReference input = default(IArrayReference), IArrayReference output = default(IArrayReference), bool addMeta = false)
        {
            // Argument order here differs from the method signature; the unit matches on names, so
            // only the strings must agree with it.
            return scope.CallFunctionUnit(addMeta, "Core.Math.Clip",
        ("input", input),
        ("min", min),
        ("max", max),
        ("output", output));
        }

        /// <summary>
        /// Defaults float.MinValue and float.MaxValue leave that side unclipped, so omitting both
        /// bounds makes the node pass values through.
        /// </summary>
        public static IArrayBuffer Clip(this IFactoryScope factory, float min = float.MinValue, float max = float.MaxValue, IArrayReference? input = default(IArrayReference), IArrayReference? output = default(IArrayReference))
        {
            // Forwards to the function-scope overload in the output scope with meta info enabled.
            return factory.OutputScope.Clip(min, max, input, output, addMeta: true);
        }
    }
}
