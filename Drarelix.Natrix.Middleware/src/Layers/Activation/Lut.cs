/*
 * Builds 16-bit fixed-point lookup tables for tanh and for a centred sigmoid. Each table samples
 * its function at size equal steps over [0, range) and scales the results by short.MaxValue. Both
 * methods return null for a non-positive size or range.
 */
using System;

namespace Drarelix.Natrix.Middleware.Layers.Activation
{
    public static class Lut
    {
        public static short[] Compute_tanh_s16(int size, int range)
        {
            if (range <= 0 || size <= 0)
            {
                return null;
            }

            var lut = new short[size];
            for (int i = 0; i < size; i++)
            {
                // The sample point is i*range/size, so size 256 and range 8 give n = 1.0 at i =
                // 32, whose entry is round(0.7616*32767) = 24955.
                double n = (double)checked(i * range) / size;
                lut[i] = checked((short)System.Math.Round(System.Math.Tanh(n) * short.MaxValue));
            }

            return lut;
        }

        public static short[] Compute_sigm_s16(int size, int range)
        {
            if (range <= 0 || size <= 0)
            {
                return null;
            }

            var lut = new short[size];
            for (int i = 0; i < size; i++)
            {
                double n = (double)checked(i * range) / size;
                // Subtracting 0.5 makes entry zero equal 0 and keeps the values below 0.5, so the
                // results fit the positive short range.
                n = 1.0 / (1.0 + System.Math.Exp(-n)) - 0.5;
                lut[i] = checked((short)System.Math.Round(n * short.MaxValue));
            }

            return lut;
        }
    }
}
