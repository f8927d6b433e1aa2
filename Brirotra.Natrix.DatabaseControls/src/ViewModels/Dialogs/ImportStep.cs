namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// The wizard steps in import.
    /// </summary>
    public enum ImportStep
    {
        /// <summary>
        /// Select data and label tracks to import.
        /// </summary>
        SelectDataAndLabelTracks,
        /// <summary>
        /// Final summary view of what sessions and track will be included in the import.
        /// </summary>
        SummaryView
    }
}
