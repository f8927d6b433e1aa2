namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// The steps of the batch import.
    /// </summary>
    public enum BatchImportStep
    {
        /// <summary>
        /// Select how the sessions are imported.
        /// </summary>
        SelectImportMode,
        /// <summary>
        /// Select the structure of the data directory.
        /// </summary>
        SelectDirectoryStructure,
        /// <summary>
        /// Run the import.
        /// </summary>
        Import
    }

    /// <summary>
    /// Different ways a session import into a database can be done.
    /// </summary>
    public enum ImportMode
    {
        /// <summary>
        /// Add new sessions to the database.
        /// </summary>
        Add,
        /// <summary>
        /// Attempt to merge new track data into existing sessions.
        /// </summary>
        Merge
    }
}
