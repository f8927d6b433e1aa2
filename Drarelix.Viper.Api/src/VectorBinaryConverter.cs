using System.Numerics;
using System.Runtime.InteropServices;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Api
{
    /// <summary>
    /// Reads vectors of T from the raw bytes an interop receives on its pipe.
    /// </summary>
    public static class VectorBinaryConverter<T> where T : unmanaged, INumber<T>
    {
        /// <summary>
        /// The bytes seen as values of T, without copying.
        /// </summary>
        public static ReadOnlySpan<T> Cast(ReadOnlySpan<byte> data) => MemoryMarshal.Cast<byte, T>(data);

        /// <summary>
        /// The bytes read as elements of the tensor's value type and converted to T, saturating at
        /// the range of T. Fixed-point values (Q7, Q15, Q31) are scaled to [-1, 1).
        /// </summary>
        public static Span<T> ConvertSaturating(ReadOnlySpan<byte> data, ITensor tensor) => tensor.Type switch
        {
            ImValueType.Float32 => Convert<float>(data, 1),
            ImValueType.Float64 => Convert<double>(data, 1),
            ImValueType.Int8 => Convert<sbyte>(data, 1),
            ImValueType.Int16 => Convert<short>(data, 1),
            ImValueType.Int32 => Convert<int>(data, 1),
            ImValueType.Int64 => Convert<long>(data, 1),
            ImValueType.UInt8 => Convert<byte>(data, 1),
            ImValueType.UInt16 => Convert<ushort>(data, 1),
            ImValueType.UInt32 => Convert<uint>(data, 1),
            ImValueType.UInt64 => Convert<ulong>(data, 1),
            ImValueType.Q7 => Convert<sbyte>(data, 1 << 7),
            ImValueType.Q15 => Convert<short>(data, 1 << 15),
            ImValueType.Q31 => Convert<int>(data, 1L << 31),
            _ => throw new NotSupportedException($"Tensor values of type {tensor.Type} cannot be converted.")
        };

        private static Span<T> Convert<TIn>(ReadOnlySpan<byte> data, double divisor) where TIn : unmanaged, INumber<TIn>
        {
            var values = MemoryMarshal.Cast<byte, TIn>(data);
            var result = new T[values.Length];
            for (var i = 0; i < values.Length; i++)
            {
                result[i] = divisor == 1
                    ? T.CreateSaturating(values[i])
                    : T.CreateSaturating(double.CreateSaturating(values[i]) / divisor);
            }

            return result;
        }
    }
}
