namespace MiveLia.Modules.Timeline.ViewModels
{
    /// <summary>
    /// Represents the behavior for when moving between labels.
    /// </summary>
    internal enum NextPreviousLabelBehavior
    {
        /// <summary>
        /// Move to the beginning of labels.
        /// </summary>
        MoveToLabelBeginning,

        /// <summary>
        /// Move to the beginning of labels and to the end of the timeline.
        /// </summary>
        MoveToLabelBeginningOrEnd,
    }
}
