using System;
using System.Windows;

namespace Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart
{
    public static class Util
    {
        public const double TwoPi = 2.0 * Math.PI;

        // A large arc spans more than PI radians
        public static bool IsLargeArc(double start, double end)
        {
            // Both ends are normalized first so that arcs crossing zero still measure their
            // counterclockwise span.
            return RadNorm(RadNorm(end) - RadNorm(start)) > Math.PI;
        }

        // Normalizes radians to the range [0, 2pi)
        public static double RadNorm(double r)
        {
            return ModFloor(r, 2.0 * Math.PI);
        }

        // Converts radians to a direction vector
        public static Vector RadToVect(double rad)
        {
            return new Vector(Math.Cos(rad), Math.Sin(rad));
        }

        /// <summary>
        /// Returns how far a lies counterclockwise past b, in [0, 2PI); e.g. a = 0.5, b = 6.0 gives
        /// 0.5 + 2PI - 6.0, about 0.78.
        /// </summary>
        public static double RadDiff(double a, double b)
        {
            // Normalize to range [0, 2PI)

            b = RadNorm(b);
            a = RadNorm(a);

            if(a < b)
            {
                a += 2 * Math.PI;
            }

            return a - b;
        }

        public static double RadMiddle(double a, double b)
        {
            // Get middle radian
            a = RadNorm(a);
            b = RadNorm(b);

            // Unwrapping b keeps the arc from a to b counterclockwise, so the result may exceed
            // 2PI; e.g. a = 6.0, b = 0.5 gives about 6.39.
            if(b < a)
            {
                b += 2 * Math.PI;
            }

            return (a + b) / 2.0;
        }

        // Like modulo, but rounds to the left instead of wrapping around
        public static double ModFloor(double a, double b)
        {
            // The result takes the sign of b, so negative a still lands in [0, b); e.g.
            // ModFloor(-1, 4) is 3.
            return a - b * Math.Floor(a / b);
        }

        // Modulo that truncates the quotient toward zero
        public static double ModTruncate(double a, double b)
        {
            // The result takes the sign of a; e.g. ModTruncate(-1, 4) is -1.
            return a - b * Math.Truncate(a / b);
        }

        // Integer modulo function that rounds to the left instead of wrapping around
        public static int ModFloor(int a, int b)
        {
            return (int)ModFloor((double)a, (double)b);
        }

        // Integer modulo function that truncates the quotient toward zero
        public static int ModTruncate(int a, int b)
        {
            return (int)ModTruncate((double)a, (double)b);
        }
    }
}
