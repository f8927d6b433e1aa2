using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;
using Brirotra.Natrix.DatabaseControls.Model;


namespace Brirotra.Natrix.DatabaseControls.Services
{

    /// <summary>
    /// Deals with importing sessions from file, merging them into the database, or updating
    /// their metadata.
    /// </summary>
    public interface ISessionImportService
    {
        /// <summary>
        /// Find sessions for the import dialog (flat structure).
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="storagePath">The path to the DATA_DIR containing sessions to be imported.</param>
        SessionScanResult ScanDirectoryFlat(IStorage storage, string storagePath);

        /// <summary>
        /// Find sessions for the import dialog (nested structure).
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="storagePath">The path to the DATA_DIR containing sessions to be imported.</param>
        SessionScanResult ScanDirectoryNested(IStorage storage, string storagePath);

        /// <summary>
        /// Find sessions for the merge dialog.
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="directoryStructureOfMergeSourceDirectory">The directory structure of the folder containing data and label files to be merged into the exisiting sessions.</param>
        /// <param name="mergeSourcePath">The path to the folder containing data and label files to be merged into the exisiting sessions.</param>
        /// <param name="sessionsToMergeWith">The existing sessions in the database.</param>
        SessionScanResult MergeScanDirectory(IStorage storage, DataDirectoryStructure directoryStructureOfMergeSourceDirectory, string mergeSourcePath, List<DatabaseSession> sessionsToMergeWith);

        /// <summary>
        /// Find sessions for the update dialog.
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="databaseSessions">The existing sessions in the database.</param>
        SessionScanResult ScanDatabase(IStorage storage, List<DatabaseSession> databaseSessions);

        /// <summary>
        /// Add new integration set sessions to the database.
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="dataDirectoryStructure">The data folder DATA_DIR structure.</param>
        /// <param name="rowsLoading">The rows to import.</param>
        /// <param name="shouldSkipFailedImportAndContinue">Func if a session fails to import (e.g. because a data file couldn't be read), if should skip and move on the the next session.</param>
        SessionImportResult DoImport(IStorage storage, DataDirectoryStructure dataDirectoryStructure, ObservableCollection<SessionSelectionRowViewModel> rowsLoading, Func<Exception, string, bool> shouldSkipFailedImportAndContinue);

        /// <summary>
        /// Update existing sessions with new track data from file.
        /// </summary>
        /// <param name="storage">The storage object.</param>
        /// <param name="rowsLoading">The rows to import.</param>
        /// <param name="shouldSkipFailedUpdateAndContinue">Func if a session fails to update, if should skip and move on the the next session.</param>
        SessionImportResult UpdateDatabase(IStorage storage, ObservableCollection<SessionSelectionRowViewModel> rowsLoading, Func<Exception, string, bool> shouldSkipFailedUpdateAndContinue);

    }
}
