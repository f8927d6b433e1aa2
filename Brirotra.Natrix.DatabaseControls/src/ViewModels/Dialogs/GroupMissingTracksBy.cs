namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// How to group missing track summaries when merging.
    /// </summary>
    public enum GroupMissingTracksBy
    {
        /// <summary>
        /// Each row is a track with session count in that column.
        /// </summary>
        Track,
        /// <summary>
        /// Each row is a session, with track names in that column.
        /// </summary>
        Session

    }
}
