/*
 * Shows a confusion matrix loaded from the document's file and links its labelled observations
 * back to the session recordings they came from. LoadFile roots a file storage at the workspace or
 * at the document's folder, reads the file through it and hands the sessions to the inner matrix
 * view model. Every later command reuses that Storage and FilePath, so LoadFile must run first.
 * The browse commands store folder-relative paths, which MatchSessions turns into a
 * session-ID-to-path map on a task and writes onto matching observations. OpenAndSelectLabel then
 * opens an observation's session at its start time, and the threshold commands rebuild the matrix
 * from the file.
 */
using Brirotra;
using Brirotra.ConfusionMatrix;
using Brirotra.Io;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Interoperability;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Track;
using MiveLia.Track.Entity;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace MiveLia.Modules.ConfusionMatrix.ViewModels
{
    class ConfusionMatrixDocumentViewModel : ValidatedDocumentViewModelBase, IFileDocument
    {
        /// <summary>
        /// Path of the chosen project file, relative to the document's folder, as returned by
        /// BrowseFile.
        /// </summary>
        private string _projectFile;
        private string _recursiveDirectory;
        /// <summary>
        /// MatchSessions reads the project file only when this equals ExternalProjectFile;
        /// otherwise it scans RecursiveDirectory.
        /// </summary>
        private RepresentativeDataSource _representativeDataSource;
        private readonly ISystemDialogService _dialogService;
        private readonly ISolutionExplorerService _solutionExplorerService;
        private readonly ITaskService _taskService;
        public MiveLia.ConfusionMatrixControls.ViewModels.ConfusionMatrixViewModel ConfusionMatrixViewModel { get; private set; }

        public string SaveDescription { get; }
        public bool IsModified { get; set; }

        public string ProjectFile
        {
            get { return _projectFile; }
            set { SetProperty(ref _projectFile, value); }
        }

        public string RecursiveDirectory
        {
            get { return _recursiveDirectory; }
            set { SetProperty(ref _recursiveDirectory, value); }
        }

        public RepresentativeDataSource RepresentativeDataSource
        {
            get { return _representativeDataSource; }
            set { SetProperty(ref _representativeDataSource, value); }
        }

        /// <summary>
        /// Written by the matching task and read by its reporting callback to show how many
        /// observations got a session path.
        /// </summary>
        private int matchedSessionCount = 0;
        private int _paginationCount = 0;
        public int PaginationCount
        {
            get { return _paginationCount; }
            // The setter also pushes the value into the paginated collection, so the page size
            // follows the view. LoadFile sets it from that collection after loading, which keeps
            // the two in step.
            set { SetProperty(ref _paginationCount, value); ConfusionMatrixViewModel.PaginatedObservations.itemsPerPage = _paginationCount; }
        }

        private double _confidenceThreshold = 0.0;
        public double ConfidenceThreshold
        {
            get { return _confidenceThreshold; }
            set { SetProperty(ref _confidenceThreshold, value); }
        }


        public ICommand BrowseProjectFileCommand { get; }
        public ICommand BrowseRecursiveDirectoryCommand { get; }
        public ICommand MatchSessionsCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand OpenAndSelectLabelCommand { get; }
        public ICommand ApplyConfidenceThresholdCommand { get; }
        public ICommand ResetConfidenceThresholdCommand { get; }

        /// <summary>
        /// Maps a session ID string to its session file's path. It is cleared at the start of each
        /// MatchSessions run and filled by that run's task. Dictionary.Add throws on a repeated
        /// session ID, which stops the filling.
        /// </summary>
        private Dictionary<string, string> SessionPaths;

        public ConfusionMatrixDocumentViewModel(ISystemDialogService dialogService, IPreferencesService preferencesService, ITaskService taskService, ISolutionExplorerService solutionExplorerService) : base(preferencesService)
        {
            _dialogService = dialogService;
            _solutionExplorerService = solutionExplorerService;
            _taskService = taskService;
            BrowseProjectFileCommand = new DelegateCommand(BrowseProjectFile);
            BrowseRecursiveDirectoryCommand = new DelegateCommand(BrowseRecursiveDirectory);
            MatchSessionsCommand = new DelegateCommand(MatchSessions);
            NextPageCommand = new DelegateCommand(NextPage);
            PreviousPageCommand = new DelegateCommand(PreviousPage);
            OpenAndSelectLabelCommand = new DelegateCommand<ConfusionSession>(OpenAndSelectLabel);
            ApplyConfidenceThresholdCommand = new DelegateCommand(ApplyConfidenceThreshold);
            ResetConfidenceThresholdCommand = new DelegateCommand(ResetConfidenceThreshold);
            ConfusionMatrixViewModel = new ConfusionMatrixControls.ViewModels.ConfusionMatrixViewModel();
            this.SessionPaths = new();
            Description = "Confusion Matrix";
            this.Icon = Images.FromResource("IconsVS/ExplodedPieChart.png");
        }

        /// <summary>
        /// Offers no save actions: the enumerator ends at once.
        /// </summary>
        public IEnumerable<ISaveAction> GetSaveActions()
        {
            yield break;
        }

        public override void LoadFile(string filePath, params object[] args)
        {
            Title = Path.GetFileName(filePath);
            SetFilePath(filePath);
            // The trailing separator makes the prefix test match whole folder names, so a
            // workspace at C:\ws does not claim a file in C:\ws2.
            var workspaceRoot = Path.GetFullPath(_solutionExplorerService.WorkspaceDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A file inside the workspace gets storage rooted at the workspace, so the browse
            // dialogs can reach any workspace file. A file outside it gets storage rooted at its
            // own folder.
            var storage = Path.GetFullPath(filePath).StartsWith(workspaceRoot)
                ? new FileStorage(_solutionExplorerService.WorkspaceDirectory, enableEvents: false)
                : new FileStorage(Path.GetDirectoryName(filePath), enableEvents: false);
            Storage = storage;
            // FilePath is replaced by the storage-local form of the path, which OpenRead and the
            // later browse and reload commands use.
            FilePath = storage.GetInfoLocal(filePath).Path;
            using (Stream fileStream = storage.OpenRead(FilePath))
            {

                ConfusionMatrixViewModel.LoadModel(new Brirotra.ConfusionMatrix.ConfusionMatrix(ConfusionCsvFile.Load(fileStream).ToList()));
            }
            // Reads back the page size the freshly loaded collection uses, so the bound control
            // starts with it.
            PaginationCount = ConfusionMatrixViewModel.PaginatedObservations.itemsPerPage;
        }

        /// <summary>
        /// Shows an open-file dialog starting in the document's folder and returns the chosen file
        /// relative to that folder. It returns null when the dialog gives no result or when
        /// GetInfoLocal gives null, which is treated as a file outside Storage.
        /// </summary>
        private string BrowseFile(string filter)
        {
            var workspaceFileOrDirectory = Storage.GetInfo(Path.GetDirectoryName(this.FilePath)) as FileStorageItem;
            var workspaceDirectory = workspaceFileOrDirectory?.FileSystemPath;

            string result = _dialogService.ShowOpenFileBrowserDialog(filter, workspaceDirectory);

            if (result == null)
                return null;

            var answer = Storage.GetInfoLocal(result);
            if (answer == null)
            {
                _dialogService.ShowErrorDialog("You can only select files from within the open workspace!");
                return null;
            }

            // Example: a document at data/x.cm and a chosen file data/proj/p.improj give
            // proj/p.improj, which MatchSessions joins back onto the document's folder.
            return PathEx.GetRelativePath(Path.GetDirectoryName(FilePath), answer.Path);
        }

        private void BrowseProjectFile()
        {
            string answer = BrowseFile("Brirotra Project (*.improj)|*.improj|All Files (*.*)|*.*");
            if (answer != null)
            {
                ProjectFile = answer;
            }
        }

        /// <summary>
        /// Folder counterpart of BrowseFile, with the same starting folder, the same null results
        /// and the same relative return value.
        /// </summary>
        private string BrowseDirectory()
        {
            var workspaceFileOrDirectory = Storage.GetInfo(Path.GetDirectoryName(this.FilePath)) as FileStorageItem;
            var workspaceDirectory = workspaceFileOrDirectory?.FileSystemPath;

            var result = _dialogService.ShowOpenDirectoryBrowserDialog(workspaceDirectory);

            if (result == null)
                return null;

            var answer = Storage.GetInfoLocal(result);
            if (answer == null)
            {
                _dialogService.ShowErrorDialog("You can only add folders from within the open workspace!");
                return null;
            }

            return PathEx.GetRelativePath(Path.GetDirectoryName(FilePath), answer.Path);
        }

        private void BrowseRecursiveDirectory()
        {
            string answer = BrowseDirectory();
            if (answer != null)
            {
                RecursiveDirectory = answer;
            }
        }

        private void MatchSessions()
        {
            // The source choice and the base folder are captured here, before the task delegate
            // runs.
            bool useProjectFile = this.RepresentativeDataSource == RepresentativeDataSource.ExternalProjectFile;
            string baseDirectory = Path.GetDirectoryName(this.FilePath);

            // Goes on when at least one of the two paths is filled in; the selected source then
            // decides which one is read.
            if (string.IsNullOrWhiteSpace(this.ProjectFile) && string.IsNullOrWhiteSpace(this.RecursiveDirectory))
            {
                _dialogService.ShowErrorDialog("Please select a project file or session directory");
                return;
            }
            // Cleared before the task starts, so lookups and counts in this run never include
            // sessions from an earlier run.
            this.SessionPaths.Clear();
            _taskService.StartNew("Matching Sessions", "Initializing",
                    delegate (ITaskHandle task)
                    {
                        if (useProjectFile)
                        {
                            var projectFile = ProjectFile;

                            // ProjectFile is relative to the document's folder, so it is joined
                            // back onto that folder. Session paths inside the project are then
                            // resolved against the project file's own folder.
                            string fullPath = PathEx.Normalize(baseDirectory + "/" + projectFile);
                            var projectFileDirectory = Path.GetDirectoryName(fullPath);
                            using (Stream fileStream = this.Storage.OpenRead(fullPath))
                            {
                                ImProject proj = ImProject.Read(fileStream, Path.GetDirectoryName(this.Storage.GetInfo(fullPath).Source.LocalPath));
                                foreach (LabeledDataSet labeledDs in proj.Database)
                                {
                                    foreach (Session session in labeledDs)
                                    {
                                        // Example: a project at data/proj/p.improj and a session
                                        // path s/1.imsession give data/proj/s/1.imsession.
                                        string sessionPath = projectFileDirectory + "/" + session.SessionFilePath;
                                        this.SessionPaths.Add(session.SessionId.ToString(), sessionPath);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string directory = PathEx.Normalize(baseDirectory + "/" + this.RecursiveDirectory);
                            // Lists the .imsession files below the chosen folder, including those
                            // in subfolders.
                            var files = this.Storage.List(directory, true, "*.imsession");

                            foreach (var file in files)
                            {
                                // Each file is opened to read its ID from the first timeline it
                                // holds; files with no timeline are skipped.
                                var reader = new Track.Context.SessionFileContext((file as FileStorageItem).FileSystemPath);
                                reader.WriteLegacy = true;
                                ITimelineEntity read = reader.GetTimelines().FirstOrDefault();
                                if (read != null)
                                {
                                    this.SessionPaths.Add(read.Id.ToString(), file.Path);
                                }

                            }
                            // When no files are found, the delegate ends here after the error
                            // dialog, before any observation is touched.
                            if (files.Length == 0)
                            {
                                _dialogService.ShowErrorDialog("No session files where found in " + RecursiveDirectory + ".\nCheck path.");
                                return;
                            }
                        }

                        // Reset on each run, then incremented for each observation whose session
                        // ID is in the map. The loop covers all items, not just the visible page.
                        matchedSessionCount = 0;
                        if (SessionPaths.Count > 0)
                        {
                            foreach (var segment in ConfusionMatrixViewModel.PaginatedObservations.allItems)
                            {
                                var sessionId = segment.SessionId;
                                // Observations with no session ID, or whose ID has no file, are
                                // left unchanged.
                                if (sessionId != null && this.SessionPaths.TryGetValue(sessionId, out var path))
                                {
                                    segment.SessionFilePath = path;
                                    matchedSessionCount++;
                                }
                            }
                        }
                    },
                    delegate (ITaskHandle task)
                    {
                        // Reports the number of sessions found and the number of observations
                        // matched in this run.
                        _dialogService.ShowInfoDialog($"{SessionPaths.Count} sessions found and {matchedSessionCount} labels' sessions are matched.");
                        // Refreshing the default view makes bound controls re-read the updated
                        // SessionFilePath values.
                        CollectionViewSource.GetDefaultView(ConfusionMatrixViewModel.PaginatedObservations).Refresh();
                    },
                    delegate (ITaskHandle task)
                    {
                        // Shown when the matching task reports failure.
                        _dialogService.ShowErrorDialog("Failed to match sessions");
                    });
        }

        private void NextPage()
        {
            ConfusionMatrixViewModel.PaginatedObservations.NextPage();
        }
        private void PreviousPage()
        {
            ConfusionMatrixViewModel.PaginatedObservations.PreviousPage();
        }

        /// <summary>
        /// Opens the session and navigates to the given segment.
        /// </summary>
        /// <param name="segment">The segment to navigate to</param>
        private void OpenAndSelectLabel(ConfusionSession segment)
        {
            // The stored session path is split so the folder can be checked first. The file is
            // then looked up in that folder, using its name as the list filter.
            string fileName = Path.GetFileName(segment.SessionFilePath);
            string directory = PathEx.Normalize(Path.GetDirectoryName(segment.SessionFilePath));
            var dir = Storage.GetInfo(directory);
            if (dir == null)
            {
                _dialogService.ShowErrorDialog("Unable to find session directory.");
                return;
            }
            // Find corresponding session file item
            var item = Storage.List(directory, recursive: false, filter: fileName).FirstOrDefault();
            if (item == null)
            {
                _dialogService.ShowErrorDialog("Unable to find any session file.");
                return;
            }
            // Only a FileStorageItem carries the real file-system path needed to open the file.
            var file = (item as FileStorageItem);
            if (file == null)
            {
                _dialogService.ShowErrorDialog($"Unable to find file {item.Path} in explorer.");
                return;
            }

            // Inject start time to navigate function in timeline view model
            var loadArgs = new Timeline.Api.ImsessionDocumentLoadArgs(TimeSpan.FromSeconds(segment.Start));

            // Example: an observation with Start 12.5 opens its session with a start offset of
            // 12.5 seconds.
            _solutionExplorerService.OpenFile(file.FileSystemPath, loadArgs);
        }

        /// <summary>
        /// Rebuilds the matrix from the file each time instead of filtering the current items, so a
        /// lower threshold applied after a higher one brings dropped sessions back.
        /// </summary>
        private void ApplyConfidenceThreshold()
        {
            this.ConfusionMatrixViewModel.PaginatedObservations.Clear();
            using (Stream fileStream = Storage.OpenRead(FilePath))
            {
                var sessions = ConfusionCsvFile.Load(fileStream);
                // The comparison is strict. With a threshold of 0.5, a session with confidence 0.5
                // is dropped and one with 0.51 is kept; the default 0.0 drops sessions whose
                // confidence is 0.
                var filteredSessions = sessions.Where(s => s.Confidence > this.ConfidenceThreshold).ToList();
                ConfusionMatrixViewModel.LoadModel(new Brirotra.ConfusionMatrix.ConfusionMatrix(filteredSessions));
            }
        }

        private void ResetConfidenceThreshold()
        {
            // Reloads every session from the file with no confidence filter. ConfidenceThreshold
            // itself keeps its value.
            this.ConfusionMatrixViewModel.PaginatedObservations.Clear();
            using (Stream fileStream = Storage.OpenRead(FilePath))
            {
                List<ConfusionSession> sessions = ConfusionCsvFile.Load(fileStream).ToList();
                ConfusionMatrixViewModel.LoadModel(new Brirotra.ConfusionMatrix.ConfusionMatrix(sessions));
            }
        }
    }

}
