namespace Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection
{
    /// <summary>
    /// How to generate(data) or where to pick up (labels) the track data.
    /// </summary>
    public enum ImportTrackSource
    {
        /// <summary>
        /// No import (not initialized).
        /// </summary>
        None,
        /// <summary>
        /// Normal mode of import, from files.
        /// </summary>
        DataFile,
        /// <summary>
        /// Use data from .ipy session project.
        /// </summary>
        SessionProject,
        /// <summary>
        /// LeftOver track from merging a session. (Always DATA_TRACK).
        /// </summary>
        MergeFolder,
        /// <summary>
        /// Create a track made of many other tracks. (Always LABEL_TRACK).
        /// </summary>
        Composite,
        /// <summary>
        /// Just make up some data (dummy data) for debugging etc.
        /// </summary>
        AutoGenerate
    }
}
