using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;
using System;

namespace Drarelix.Natrix.Object
{
    public static class BufferExtensions
    {
        ///<summary>Allow an array to be passed as a command line (-i:X) or model input.</summary>
        ///<returns>A read-only IArrayBuffer holding the array.</returns>
        public static IArrayBuffer ToReadonlyBuffer(this Array array, int id, Shape? shape = null, ValueType? type = null, string? label = null)
            => new ArrayBuffer(id, shape ?? new Shape(array), type ?? array.GetValueType(), MemorySegment.ReadOnly, array, label);

        /// <summary>Use this to declare a buffer in the object file.</summary>
        /// <returns>A buffer object that can be refenced by FunctionImplementations</returns>
        public static IArrayBuffer DeclareBuffer(this IFunctionScope scope, Shape shape, ValueType type, string? label = null)
        {
            // Each declared buffer takes a fresh id from the scope's factory; no storage is
            // attached, only shape and type.
            return new ArrayBuffer(scope.IdFactory.NextId(), shape, type, MemorySegment.Buffer, null, label);
        }
    }
}
