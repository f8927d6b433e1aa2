namespace MiveLia.Modules.Timeline.ViewModels
{
    /// <summary>
    /// Represents a direction related to some underlying context.
    /// </summary>
    internal enum Direction
    {
        /// <summary>
        /// The direction is set to none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Backward/to the beginning of the timeline.
        /// </summary>
        Backward = -1,

        /// <summary>
        /// Forward/to the end of the timeline.
        /// </summary>
        Forward = 1
    }
}
