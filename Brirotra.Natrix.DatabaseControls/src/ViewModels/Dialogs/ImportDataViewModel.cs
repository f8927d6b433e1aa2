/*
 * Runs a step-by-step import dialog. A mode command picks Add or Merge. The user then chooses the
 * folder and its structure, and Scan fills RowsLoading from the session import service; on Merge,
 * Scan also builds MissingTracks. Import closes the dialog with its result through RequestClose.
 * Storage and the database sessions arrive in OnDialogOpened, before any scan. Step records
 * progress, and changing the folder or structure sends it back to SelectDirectoryStructure, so
 * Import scans again before it returns anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brirotra.Natrix.DatabaseControls.Model;
using Brirotra.Natrix.DatabaseControls.Services;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;
using Brirotra.Natrix.Storage;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// The import wizard: pick Add or Merge, the data folder and its structure, then the sessions.
    /// Add returns "NewSessionFiles"; Merge writes the tracks into the database sessions and returns
    /// "UpdatedSessionFiles". Takes "Storage" and "Sessions" (the database sessions).
    /// </summary>
    public class ImportDataViewModel : BindableBase, IDialogAware
    {
        private readonly ISystemDialogService _dialogService;
        private readonly SessionImportService _importService = new SessionImportService();
        private IStorage _storage;
        /// <summary>
        /// Starts empty so MergeEnabled reads false before OnDialogOpened, which replaces it with
        /// the caller's list or a fresh empty list.
        /// </summary>
        private List<DatabaseSession> _sessions = new List<DatabaseSession>();
        private BatchImportStep _step;
        private ImportMode _importMode;
        private DataDirectoryStructure _dataDirectoryStructure;
        private string _sourcePath;
        private ObservableCollection<MissingTrack> _missingTracks = new ObservableCollection<MissingTrack>();
        private GroupMissingTracksBy _groupMissingTracksBy;

        public string Title => "Import Data";

        public BatchImportStep Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }

        public ImportMode ImportMode
        {
            get => _importMode;
            set => SetProperty(ref _importMode, value);
        }

        /// <summary>
        /// Merge needs database sessions to merge into, so with none passed in only Add is offered;
        /// being computed, its change is raised by hand in OnDialogOpened.
        /// </summary>
        public bool MergeEnabled => _sessions.Count > 0;

        public DataDirectoryStructure DataDirectoryStructure
        {
            get => _dataDirectoryStructure;
            // Prism's SetProperty calls ResetScan only when the value really changes, so picking
            // the same structure or path again keeps the current scan.
            set => SetProperty(ref _dataDirectoryStructure, value, ResetScan);
        }

        public string SourcePath
        {
            get => _sourcePath;
            set => SetProperty(ref _sourcePath, value, ResetScan);
        }

        /// <summary>
        /// Get-only, so Scan refills this one instance in place and bindings keep pointing at it,
        /// while MissingTracks is replaced as a whole.
        /// </summary>
        public ObservableCollection<SessionSelectionRowViewModel> RowsLoading { get; } = new ObservableCollection<SessionSelectionRowViewModel>();

        public ObservableCollection<MissingTrack> MissingTracks
        {
            get => _missingTracks;
            set => SetProperty(ref _missingTracks, value);
        }

        public GroupMissingTracksBy GroupMissingTracksBy
        {
            get => _groupMissingTracksBy;
            set => SetProperty(ref _groupMissingTracksBy, value);
        }

        public ICommand ImportModeSelectedCommand { get; }
        public ICommand BrowseCommand { get; }
        public ICommand ScanCommand { get; }
        public ICommand AcceptDialogCommand { get; }
        public ICommand CancelDialogCommand { get; }

        public DialogCloseListener RequestClose { get; }

        public ImportDataViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            ImportModeSelectedCommand = new DelegateCommand<object>(mode =>
            {
                // The parameter may arrive as the enum itself or as its name; for example the text
                // "Merge" parses to ImportMode.Merge, and either way the dialog moves on to the
                // structure step.
                ImportMode = mode is ImportMode m ? m : Enum.Parse<ImportMode>(mode.ToString());
                Step = BatchImportStep.SelectDirectoryStructure;
            });
            BrowseCommand = new DelegateCommand(() =>
            {
                // The browser opens at the current path; an empty or whitespace result, as from
                // cancelling, leaves SourcePath and the scan untouched.
                var path = _dialogService.ShowOpenDirectoryBrowserDialog(SourcePath);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    SourcePath = path;
                }
            });
            ScanCommand = new DelegateCommand(Scan);
            AcceptDialogCommand = new DelegateCommand(Import);
            CancelDialogCommand = new DelegateCommand(() => RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)));
        }

        /// <summary>
        /// A changed folder or structure needs a new scan before importing.
        /// </summary>
        private void ResetScan()
        {
            Step = BatchImportStep.SelectDirectoryStructure;
        }

        /// <summary>
        /// Lists the sessions of the chosen folder; on Merge, also every track a matched session
        /// lacks that another one has, and every database session with no match.
        /// </summary>
        private void Scan()
        {
            // Without a folder nothing is scanned and Step stays where it was.
            if (string.IsNullOrWhiteSpace(SourcePath))
            {
                _dialogService.ShowErrorDialog("Choose the data folder.");
                return;
            }

            SessionScanResult result;
            try
            {
                // The folder browser gives a file system path; the scans take a storage path.
                var storagePath = _storage.GetInfoLocal(SourcePath)?.Path ?? SourcePath;
                // Only the merge scan is given the database sessions.
                result = ImportMode == ImportMode.Merge
                    ? _importService.MergeScanDirectory(_storage, DataDirectoryStructure, storagePath, _sessions)
                    : _importService.ScanDirectory(_storage, DataDirectoryStructure, storagePath);
            }
            catch (Exception e)
            {
                // A failed scan shows the message and returns before RowsLoading, MissingTracks or
                // Step are touched.
                _dialogService.ShowErrorDialog("Failed to scan the folder. " + e.Message);
                return;
            }

            RowsLoading.Clear();
            foreach (var row in result.RowsLoading)
            {
                RowsLoading.Add(row);
            }

            // Every cell starts checked, so by default every scanned track of every session is
            // imported.
            foreach (var cell in RowsLoading.SelectMany(x => x.Cells))
            {
                cell.Checked = true;
            }

            var missing = new ObservableCollection<MissingTrack>();
            if (ImportMode == ImportMode.Merge)
            {
                // Union of the track names over all scanned rows, each name listed once.
                var trackNames = RowsLoading.SelectMany(x => x.Cells).Select(x => x.Column.Name).Distinct().ToList();
                foreach (var row in RowsLoading)
                {
                    // For each row, every name it lacks becomes a missing track; for example, if
                    // row A has acc and gyro and row B has only acc, B gets one entry for gyro.
                    foreach (var name in trackNames.Where(n => row.Cells.All(c => c.Column.Name != n)))
                    {
                        missing.Add(new MissingTrack(row.Name, name));
                    }
                }

                // A database session whose SessionId matches no scanned row gets every scanned
                // track name listed as missing, under its session file name.
                foreach (var session in _sessions.Where(s => RowsLoading.All(r => r.SessionId != s.SessionId)))
                {
                    foreach (var name in trackNames)
                    {
                        missing.Add(new MissingTrack(System.IO.Path.GetFileName(session.SessionFilePath), name));
                    }
                }
            }

            // The step moves to Import only after a scan that reached this point.
            MissingTracks = missing;
            Step = BatchImportStep.Import;
        }

        private void Import()
        {
            // Pressing OK before a scan, or after the folder or structure changed, runs the scan
            // instead; a second OK then imports.
            if (Step != BatchImportStep.Import)
            {
                Scan();
                return;
            }

            var parameters = new DialogParameters();
            if (ImportMode == ImportMode.Add)
            {
                // Add passes back only the paths of rows with at least one checked cell, so a row
                // whose cells are all unchecked is left out.
                parameters.Add("NewSessionFiles", RowsLoading.Where(x => x.Cells.Any(c => c.Checked == true)).Select(x => x.Path).ToList());
            }
            else
            {
                // On a session that fails to merge, the callback asks the user and returns true
                // for Yes, the answer to "skip it and continue".
                var result = _importService.DoImport(_storage, DataDirectoryStructure, RowsLoading, (e, name) =>
                    _dialogService.ShowErrorDialog($"Failed to merge {name}. {e.Message} Skip it and continue?", System.Windows.MessageBoxButton.YesNo).Result == ButtonResult.Yes);
                parameters.Add("UpdatedSessionFiles", result.UpdatedSessionFiles);
            }

            RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            _storage = parameters.GetValue<IStorage>("Storage");
            // A missing Sessions value becomes an empty list, so MergeEnabled and the merge scan
            // get a list rather than null.
            _sessions = parameters.GetValue<List<DatabaseSession>>("Sessions") ?? new List<DatabaseSession>();
            RaisePropertyChanged(nameof(MergeEnabled));
        }
    }
}
