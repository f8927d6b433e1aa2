using System;

namespace Brirotra
{
    /// <summary>
    /// A range of values given by where it begins and its length
    /// </summary>
    /// <param name="Begin">Lowest value</param>
    /// <param name="Length">Distance from the lowest to the highest value</param>
    public readonly record struct ValueRange(double Begin, double Length)
    {
        /// <summary>
        /// The empty range at zero
        /// </summary>
        public static ValueRange Zero { get; } = default;

        /// <summary>
        /// The range from 0 to 1
        /// </summary>
        public static ValueRange Identity { get; } = new ValueRange(0, 1);

        /// <summary>
        /// Highest value
        /// </summary>
        public double End => Begin + Length;

        /// <summary>
        /// Create a range from its two bounds, in either order
        /// </summary>
        public static ValueRange MinMax(double a, double b) => new ValueRange(Math.Min(a, b), Math.Abs(b - a));
    }
}
