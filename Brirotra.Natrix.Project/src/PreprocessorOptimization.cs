namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Values are fixed explicitly, so they stay stable if they are stored as numbers. The CmsisQ31
    /// and CmsisQ15 summaries match, and the member name tells them apart.
    /// </summary>
    public enum PreprocessorOptimization
    {
        /// <summary>
        /// Generate basic C99 optimized or unoptimized preprocessor.
        /// </summary>
        None = 0,

        /// <summary>
        /// Generate processors using CMSIS-DSP float32 functions.
        /// </summary>
        CmsisFloat32 = 1,

        /// <summary>
        /// Generate processors using fixed point (Q15, Q31) functions.
        /// </summary>
        CmsisQ31 = 2,

        /// <summary>
        /// Generate processors using fixed point (Q15, Q31) functions.
        /// </summary>
        CmsisQ15 = 3,
    }
}
