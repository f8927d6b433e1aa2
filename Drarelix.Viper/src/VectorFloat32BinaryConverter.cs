/*
 * Decodes a tensor's raw bytes into a float array. Convert reads the element type, the element
 * count (from Shape.Flat) and the quantisation parameters from the ITensor, then dispatches to one
 * typed routine. Each routine copies count elements starting at byteIndex with Buffer.BlockCopy,
 * widens or rescales them to float, and advances byteIndex by the bytes it consumed. Because of
 * that shared index, several tensors can be read back to back from one buffer.
 */
using System;

namespace Drarelix.Viper
{
    public class VectorFloat32BinaryConverter
    {
        /// <summary>
        /// Missing Shifted, Scale and Offset default to 0, 1.0 and 0; with those defaults a D value
        /// decodes to its raw integer and a Q7 value is divided by 128. Type None yields null, and
        /// Float64, Bool, String and any other type throw NotImplementedException before byteIndex
        /// moves.
        /// </summary>
        public static float[] Convert(byte[] data, ref int byteIndex, Viper.Object.Expressions.ITensor sourceTensor)
        {
            int count = sourceTensor.Shape.Flat;
            int shifted = sourceTensor.Shifted ?? 0;
            double scale = sourceTensor.Scale ?? 1.0;
            long offset = sourceTensor.Offset ?? 0;

            return sourceTensor.Type switch
            {
                Viper.Object.ImValueType.None => null,

                Viper.Object.ImValueType.Float32 => ConvertF32(data, ref byteIndex, count),
                Viper.Object.ImValueType.Float64 => throw new NotImplementedException(),

                Viper.Object.ImValueType.Int8 => ConvertS8(data, ref byteIndex, count),
                Viper.Object.ImValueType.Int16 => ConvertS16(data, ref byteIndex, count),
                Viper.Object.ImValueType.Int32 => ConvertS32(data, ref byteIndex, count),
                Viper.Object.ImValueType.Int64 => ConvertS64(data, ref byteIndex, count),

                Viper.Object.ImValueType.UInt8 => ConvertU8(data, ref byteIndex, count),
                Viper.Object.ImValueType.UInt16 => ConvertU16(data, ref byteIndex, count),
                Viper.Object.ImValueType.UInt32 => ConvertU32(data, ref byteIndex, count),
                Viper.Object.ImValueType.UInt64 => ConvertU64(data, ref byteIndex, count),

                Viper.Object.ImValueType.Q7 => ConvertQ7(data, ref byteIndex, count, shifted),
                Viper.Object.ImValueType.Q15 => ConvertQ15(data, ref byteIndex, count, shifted),
                Viper.Object.ImValueType.Q31 => ConvertQ31(data, ref byteIndex, count, shifted),

                Viper.Object.ImValueType.D8 => ConvertD8(data, ref byteIndex, count, scale, offset),
                Viper.Object.ImValueType.D16 => ConvertD16(data, ref byteIndex, count, scale, offset),
                Viper.Object.ImValueType.D32 => ConvertD32(data, ref byteIndex, count, scale, offset),

                Viper.Object.ImValueType.Bool => throw new NotImplementedException(),
                Viper.Object.ImValueType.String => throw new NotImplementedException(),
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// The routines can also be called directly with any count; a count of 0 copies nothing and
        /// leaves byteIndex unchanged.
        /// </summary>
        public static float[] ConvertF32(byte[] data, ref int byteIndex, int count)
        {
            float[] output = new float[count];
            // BlockCopy copies raw bytes, so elements are read in the host's byte order. It throws
            // ArgumentException if data holds too few bytes after byteIndex, and since the index
            // is advanced only after the copy, it stays put on failure.
            Buffer.BlockCopy(data, byteIndex, output, 0, count * 4);
            byteIndex += count * 4;
            return output;
        }

        public static float[] ConvertS8(byte[] data, ref int byteIndex, int count)
        {
            sbyte[] l = new sbyte[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count);
            byteIndex += count;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertS16(byte[] data, ref int byteIndex, int count)
        {
            short[] l = new short[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 2);
            byteIndex += count * 2;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertS32(byte[] data, ref int byteIndex, int count)
        {
            int[] l = new int[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 4);
            byteIndex += count * 4;
            // The conversion to float is exact for 8 and 16-bit values, but 32 and 64-bit integers
            // above 2^24 in magnitude round to the nearest float.
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertS64(byte[] data, ref int byteIndex, int count)
        {
            long[] l = new long[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 8);
            byteIndex += count * 8;
            return Array.ConvertAll(l, x => (float)x);
        }


        public static float[] ConvertU8(byte[] data, ref int byteIndex, int count)
        {
            byte[] l = new byte[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count);
            byteIndex += count;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertU16(byte[] data, ref int byteIndex, int count)
        {
            UInt16[] l = new UInt16[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 2);
            byteIndex += count * 2;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertU32(byte[] data, ref int byteIndex, int count)
        {
            UInt32[] l = new UInt32[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 4);
            byteIndex += count * 4;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertU64(byte[] data, ref int byteIndex, int count)
        {
            UInt64[] l = new UInt64[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 8);
            byteIndex += count * 8;
            return Array.ConvertAll(l, x => (float)x);
        }

        public static float[] ConvertD8(byte[] data, ref int byteIndex, int count, double scale, long offset)
        {
            sbyte[] l = new sbyte[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count);
            byteIndex += count;
            // Affine dequantisation, for example x = 10, offset 2 and scale 0.5 give (10 - 2) *
            // 0.5 = 4. The subtraction runs in long and the product in double before narrowing to
            // float.
            return Array.ConvertAll(l, x => (float)((x - offset) * scale));
        }

        public static float[] ConvertD16(byte[] data, ref int byteIndex, int count, double scale, long offset)
        {
            short[] l = new short[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 2);
            byteIndex += count * 2;
            return Array.ConvertAll(l, x => (float)((x - offset) * scale));
        }

        public static float[] ConvertD32(byte[] data, ref int byteIndex, int count, double scale, long offset)
        {
            int[] l = new int[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 4);
            byteIndex += count * 4;
            return Array.ConvertAll(l, x => (float)((x - offset) * scale));
        }

        public static float[] ConvertQ7(byte[] data, ref int byteIndex, int count, int shift)
        {
            sbyte[] l = new sbyte[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count);
            byteIndex += count;
            // The divisor is 128 shifted right by shift. With shift 0, x = 64 gives 0.5; with
            // shift 1 the divisor is 64, so the same x gives 1.0.
            return Array.ConvertAll(l, x => x / (float)(0x80 >> shift));
        }

        public static float[] ConvertQ15(byte[] data, ref int byteIndex, int count, int shift)
        {
            short[] l = new short[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 2);
            byteIndex += count * 2;
            // Same scheme with 32768 as the base divisor, so shift 0 maps the full short range
            // onto [-1, 1).
            return Array.ConvertAll(l, x => x / (float)(0x8000 >> shift));
        }

        public static float[] ConvertQ31(byte[] data, ref int byteIndex, int count, int shift)
        {
            int[] l = new int[count];
            Buffer.BlockCopy(data, byteIndex, l, 0, count * 4);
            byteIndex += count * 4;
            // int.MinValue >>> shift is a logical shift of the 0x80000000 bit pattern, and the
            // uint cast turns shift 0 into 2147483648 instead of a negative divisor; shift 1 gives
            // 1073741824.
            return Array.ConvertAll(l, x => x / (float)(uint)(int.MinValue >>> shift));
        }
    }
}
