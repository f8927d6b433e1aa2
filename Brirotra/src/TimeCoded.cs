namespace Brirotra
{
    /// <summary>
    /// A value placed on a timeline, with begin and duration in seconds
    /// </summary>
    /// <typeparam name="T">Type of the value</typeparam>
    public readonly struct TimeCoded<T>
    {
        /// <summary>
        /// Place a value at one instant
        /// </summary>
        public TimeCoded(double begin, T value) : this(begin, 0, value)
        {
        }

        /// <summary>
        /// Place a value over a span of time
        /// </summary>
        public TimeCoded(double begin, double duration, T value)
        {
            Begin = begin;
            Duration = duration;
            Value = value;
        }

        /// <summary>
        /// Start in seconds
        /// </summary>
        public double Begin { get; }

        /// <summary>
        /// Duration in seconds
        /// </summary>
        public double Duration { get; }

        /// <summary>
        /// End in seconds
        /// </summary>
        public double End => Begin + Duration;

        /// <summary>
        /// Middle in seconds
        /// </summary>
        public double Center => Begin + Duration / 2;

        /// <summary>
        /// The value
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// The same value moved by the given offset in seconds
        /// </summary>
        public TimeCoded<T> WithOffset(double offset) => new TimeCoded<T>(Begin + offset, Duration, Value);
    }
}
