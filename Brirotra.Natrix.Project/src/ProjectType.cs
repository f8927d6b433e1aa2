namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Each project type limits which labelling styles and symbol-mapping contracts are accepted.
    /// The summaries give the allowed class counts, for example one class for Anomaly and zero for
    /// Regression.
    /// </summary>
    public enum ProjectType
    {
        /// <summary>
        /// Supports unsorted, overlapped labels. Class map with 1 or more classes.
        /// <para>
        /// Supports complete, unassigned, and empty sets symbol mapping.
        /// </para>
        /// </summary>
        Classification,

        /// <summary>
        /// Supports unlabeled, overlapped labels. Class map with 1 class.
        /// <para>
        /// Supports complete and empty sets symbol mapping.
        /// </para>
        /// </summary>
        Anomaly,

        /// <summary>
        /// Supports only continuous unlabeled. Class map with 0 classes.
        /// <para>
        /// Supports 'None' and empty sets symbol mapping.
        /// </para>
        /// </summary>
        Regression,

        /// <summary>
        /// Supports only full frame exhaustive labeled.
        /// <para>
        /// Supports complete and unassigned sets symbol mapping.
        /// </para>
        /// </summary>
        ObjectDetection,

        /// <summary>
        /// Supports only full session, images labeled.
        /// <para>
        /// Supports complete and unassigned sets symbol mapping.
        /// </para>
        /// </summary>
        ImageClassification,
    }
}
