using System;

namespace Brirotra
{
    /// <summary>
    /// A span of time on a timeline: where it begins and how long it lasts
    /// </summary>
    /// <param name="Begin">Start of the interval</param>
    /// <param name="Length">Duration of the interval</param>
    public readonly record struct TimeInterval(TimeSpan Begin, TimeSpan Length)
    {
        /// <summary>
        /// The empty interval at time zero
        /// </summary>
        public static TimeInterval Zero { get; } = default;

        /// <summary>
        /// Marks an interval that is not set; a union with it yields the other interval
        /// </summary>
        public static TimeInterval Invalid { get; } = new TimeInterval(TimeSpan.MinValue, TimeSpan.Zero);

        /// <summary>
        /// Create an interval from its begin and length in seconds
        /// </summary>
        public TimeInterval(double begin, double length) : this(TimeSpan.FromSeconds(begin), TimeSpan.FromSeconds(length))
        {
        }

        /// <summary>
        /// End of the interval
        /// </summary>
        public TimeSpan End => Begin + Length;

        /// <summary>
        /// Middle of the interval
        /// </summary>
        public TimeSpan Center => Begin + Length / 2;

        /// <summary>
        /// Create an interval from its begin and end
        /// </summary>
        public static TimeInterval BeginEnd(TimeSpan begin, TimeSpan end) => new TimeInterval(begin, end - begin);

        /// <summary>
        /// Create an interval from its begin and end in seconds
        /// </summary>
        public static TimeInterval BeginEnd(double begin, double end) => BeginEnd(TimeSpan.FromSeconds(begin), TimeSpan.FromSeconds(end));

        /// <summary>
        /// The smallest interval that covers both intervals
        /// </summary>
        public TimeInterval Union(TimeInterval other)
        {
            if (this == Invalid)
            {
                return other;
            }
            if (other == Invalid)
            {
                return this;
            }
            return BeginEnd(Begin < other.Begin ? Begin : other.Begin, End > other.End ? End : other.End);
        }

        /// <summary>
        /// The same interval moved by the given offset
        /// </summary>
        public TimeInterval WithOffset(TimeSpan offset) => this with { Begin = Begin + offset };
    }
}
