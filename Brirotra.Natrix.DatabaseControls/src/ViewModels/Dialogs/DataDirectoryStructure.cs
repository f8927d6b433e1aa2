namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Different possible DATA_DIR structures for the <see cref="BatchImportDatabaseDialogViewModel"/>.
    /// </summary>
    public enum DataDirectoryStructure { Flat, Nested }

}
