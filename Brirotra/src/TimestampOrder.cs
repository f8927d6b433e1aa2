namespace Brirotra
{
    /// <summary>
    /// Methods used to order timestamps between recorded session samples
    /// </summary>
    public enum TimestampOrder
    {
        /// <summary>
        /// Unknown 
        /// </summary>
        Unknown,

        /// <summary>
        /// Timestamps not unique when converted down to float32
        /// </summary>
        NotUniqueAsFloat32,

        /// <summary>
        /// Timestamps are not sorted (thus unordered)
        /// </summary>
        Unsorted,

        /// <summary>
        /// Timestamps are increasing
        /// </summary>
        Increasing,

        /// <summary>
        /// Same as Increasing, but also strictly (not all the same)
        /// </summary>
        StrictlyIncreasing,
    }
}
