/*
 * Drives the new-project dialog. On opening it sets the location, fetches project templates and
 * shows them as a folder tree filtered by the search text. Choosing a template or toggling project
 * data recomputes the suggested name and download sizes. OK checks the name and target directory,
 * then either runs the template's Create delegate or starts a background task. That task downloads
 * and unpacks the package, opens the result in the solution explorer and reports a creation event.
 * A location outside the current workspace makes the workspace switch to the new project.
 */
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Modules.TemplateBrowser.Services;
using MiveLia.Modules.TemplateBrowser.Util;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;


namespace MiveLia.Modules.TemplateBrowser.ViewModels.Dialogs
{
    internal class NewProjectDialogViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// The full fetched list; it stays null until the fetch in OnDialogOpened succeeds, which
        /// keeps search and tree building idle until then.
        /// </summary>
        private ProjectTemplate[] _templates;
        private ProjectTemplate _selectedTemplate;

        private readonly ITemplateBrowserService _templateService;
        private readonly ISystemDialogService _dialogService;
        private readonly ISolutionExplorerService _explorerService;
        private readonly ITaskService _taskService;
        private readonly IEventReportingService _eventReportingService;

        private string _projectName;
        private string _location;
        private string _locationMessage;
        private ProjectFolderNode _root;
        private ProjectFolderNode _selectedFolder;
        private string _searchText;
        private long _totalDownloadSize;
        private bool _includeProjectData;
        private long _dataDownloadSize;
        private bool _haveDataDownload;
        /// <summary>
        /// True while ProjectName holds a value set by code rather than typed by the user, so a
        /// later template choice may replace it.
        /// </summary>
        private bool _isDefaultProjectName;

        public NewProjectDialogViewModel(ITemplateBrowserService templateService, ISystemDialogService dialogService, ISolutionExplorerService explorerService, ITaskService taskService, IEventReportingService eventReportingService)
        {
            _templateService = templateService;
            _dialogService = dialogService;
            _explorerService = explorerService;
            _taskService = taskService;
            _includeProjectData = true;
            _eventReportingService = eventReportingService;


            // OK is enabled only while a template is selected, and this is re-checked each time
            // SelectedTemplate changes.
            OkButtonCommand = new DelegateCommand(OnOkButton, () => SelectedTemplate != null).ObservesProperty(() => SelectedTemplate);
            CancelButtonCommand = new DelegateCommand(OnCancelButton);
            BrowseLocationCommand = new DelegateCommand(BrowseLocation);

            // Assigning ProjectName clears _isDefaultProjectName in the setter callback, so the
            // flag is set back afterwards; the same order is used wherever code assigns a name.
            ProjectName = "UntitledProject";
            _isDefaultProjectName = true;
            // Moving from null to empty runs SearchTextChanged, which does nothing until templates
            // are fetched.
            SearchText = string.Empty;
        }

        public DelegateCommand OkButtonCommand { get; }
        public DelegateCommand CancelButtonCommand { get; }
        public DelegateCommand BrowseLocationCommand { get; }

        public ProjectTemplate SelectedTemplate
        {
            get { return _selectedTemplate; }
            set { this.SetProperty(ref _selectedTemplate, value, OnSelectedTemplateChanged); }
        }
        public ProjectFolderNode SelectedFolder
        {
            get { return _selectedFolder; }
            set { this.SetProperty(ref _selectedFolder, value); }
        }

        public ProjectFolderNode Root
        {
            get { return _root; }
            set { SetProperty(ref _root, value); }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { this.SetProperty(ref _projectName, value, () => _isDefaultProjectName = false); }
        }
        public string Location
        {
            get { return _location; }
            // Every change re-runs CheckLocation to update LocationMessage; its return value is
            // unused here.
            set { SetProperty(ref _location, value, () => CheckLocation()); }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value, SearchTextChanged); }
        }

        public string LocationMessage
        {
            get { return _locationMessage; }
            set { SetProperty(ref _locationMessage, value); }
        }

        public long TotalDownloadSize
        {
            get { return _totalDownloadSize; }
            set { SetProperty(ref _totalDownloadSize, value); }
        }

        public long DataDownloadSize
        {
            get { return _dataDownloadSize; }
            set { SetProperty(ref _dataDownloadSize, value); }
        }

        public bool IncludeProjectData
        {
            get { return _includeProjectData; }
            set
            {
                // Recomputes TotalDownloadSize whenever the data option is toggled.
                SetProperty(ref _includeProjectData, value, OnSelectedTemplateChanged);
            }
        }

        public bool HaveDataDownload
        {
            get { return _haveDataDownload; }
            set { SetProperty(ref _haveDataDownload, value); }
        }

        /// <summary>
        /// Location joined with the trimmed name: Location C:\Work and name " Robot " give
        /// C:\Work\Robot.
        /// </summary>
        public string ProjectDirectory
        {
            get
            {
                return Path.Combine(Location, ProjectName.Trim());
            }
        }
        /// <summary>
        /// ProjectDirectory, a forward slash, the trimmed name and the template's extension, as in
        /// C:\Work\Robot/Robot.improj; a template must be selected.
        /// </summary>
        public string ProjectFile
        {
            get
            {
                return ProjectDirectory + "/" + ProjectName.Trim() + (SelectedTemplate.IsViperTemplate ? ".improjv" : ".improj");
            }
        }

        /// <summary>
        /// Keeps the name and sizes in step with the selection. A name the user typed survives
        /// unless it is blank or equals the new template's default name.
        /// </summary>
        private void OnSelectedTemplateChanged()
        {
            if (SelectedTemplate == null)
            {
                HaveDataDownload = false;
                DataDownloadSize = 0;
                TotalDownloadSize = 0;
                ProjectName = "UntitledProject";
                _isDefaultProjectName = true;
                return;
            }
            if (_isDefaultProjectName || string.IsNullOrWhiteSpace(ProjectName) || ProjectName == SelectedTemplate.DefaultProjectName)
            {
                ProjectName = SelectedTemplate.DefaultProjectName;
                _isDefaultProjectName = true;
            }

            HaveDataDownload = SelectedTemplate.ProjectPackageNoDataUri != null;
            // Without a no-data package, project data must be included. The field is written
            // directly and the change raised by hand so the setter does not call this method
            // again.
            if (!HaveDataDownload && !_includeProjectData)
            {
                _includeProjectData = true;
                RaisePropertyChanged(nameof(IncludeProjectData));
            }
            DataDownloadSize = SelectedTemplate.DataPackageSize;
            // Example: a package of 500 with a data part of 380 gives 500 with data and 120
            // without.
            TotalDownloadSize = IncludeProjectData ? SelectedTemplate.ProjectPackageSize : SelectedTemplate.ProjectPackageSize - SelectedTemplate.DataPackageSize;
        }

        /// <summary>
        /// Validation failures return with the dialog still open. An error from a Create delegate
        /// is shown, but the dialog still closes with OK. Any other exception shows a generic
        /// failure message and leaves the dialog open.
        /// </summary>
        private void OnOkButton()
        {
            try
            {
                if (!CheckProjectName())
                {
                    return;
                }
                if (!CheckProjectDirectory())
                {
                    return;
                }


                if (SelectedTemplate.Create == null)
                {
                    // Run create directly
                    CreateProjectFiles();
                }
                else
                {
                    // Run delegate
                    try
                    {
                        SelectedTemplate.Create(ProjectDirectory, ProjectName);
                    }
                    catch (Exception ex)
                    {
                        _dialogService.ShowErrorDialog(ex.Message);
                    }
                }
                RaiseRequestClose(new DialogResult(ButtonResult.OK));
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog($"Failed to create project. {ex.Message}");
            }
        }

        private void OnCancelButton()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// Virtual, so a subclass can intercept closing; every close in this class goes through it.
        /// </summary>
        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        /// <summary>
        /// Opens path, by default ProjectDirectory, as the workspace when Location is not under the
        /// current workspace directory. The appended separators keep C:\Work2 from counting as
        /// inside C:\Work.
        /// </summary>
        private void ChangeWorkspace(string path = null)
        {
            if (path == null)
            {
                path = ProjectDirectory;
            }
            var locationPath = Path.GetFullPath(Location + Path.DirectorySeparatorChar);
            var workspacePath = _explorerService.WorkspaceDirectory + Path.DirectorySeparatorChar;

            if (!locationPath.StartsWith(workspacePath))
            {
                _explorerService.OpenWorkspace(path);
            }
        }

        /// <summary>
        /// Starts the download task, warns when more than 1 MiB (1,048,576 bytes) is expected,
        /// switches workspace if needed and closes the dialog. The task reads this view model's
        /// properties when it runs, so it uses whatever they hold at that moment.
        /// </summary>
        private void CreateProjectFiles()
        {
            _taskService.StartNew("Downloading Project", "Downloading project data from Cloud.", TaskStart, TaskOnLoaded, TaskOnError, true, true, false);
            if (TotalDownloadSize > 1024 * 1024)
            {
                _dialogService.ShowInfoDialog("Your project data is downloaded in the background.\nYou can see your background tasks down in the purple status bar.\n\nNOTE! Wait until all data is downloaded before you continue with your project.");
            }

            ChangeWorkspace();

            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        /// <summary>
        /// Cancelled tasks end without a message; other failures show the task title and the error
        /// message, if any.
        /// </summary>
        private void TaskOnError(ITaskHandle task)
        {
            if (task.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            _dialogService.ShowErrorDialog($"Task '{task.Title}' failed. " + task.Error?.Message);
        }

        private void TaskOnLoaded(ITaskHandle task)
        {
        }

        /// <summary>
        /// Runs as the background task. It chooses the full or no-data package and unpacks it into
        /// ProjectDirectory, renaming the template's default project file. Unless cancelled, it
        /// then opens the result and reports the event.
        /// </summary>
        private void TaskStart(ITaskHandle task)
        {
            var defaultProjectFileName = SelectedTemplate.DefaultProjectName + (SelectedTemplate.IsViperTemplate ? ".improjv" : ".improj");
            if (IncludeProjectData)
            {
                // A missing URL throws ArgumentException, which ends the task before any download.
                var url = SelectedTemplate.ProjectPackageUri ?? throw new ArgumentException("The url to the requested package is missing from the template.");
                task.Title = "Downloading project data from Cloud.";
                NetworkHelper.DownloadAndUnzip(url, TotalDownloadSize, ProjectDirectory, defaultProjectFileName, task);
            }
            else
            {
                var url = SelectedTemplate.ProjectPackageNoDataUri ?? throw new ArgumentException("The url to the requested package is missing from the template.");
                NetworkHelper.DownloadAndUnzip(url, TotalDownloadSize, ProjectDirectory, defaultProjectFileName, task);
            }
            // Checked again because DownloadAndUnzip returns quietly on cancellation, and nothing
            // should be opened then.
            if (task.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Open project file in SolutionExplorer
            if (!SelectedTemplate.IsViperTemplate)
            {
                // Ordinary templates get their folder refreshed and project file opened. For
                // IsViperTemplate ones, ProjectCreated is raised with the .improjv path and the
                // folder is only refreshed.
                DispatcherHelper.Invoke(() => _explorerService.RefreshFolder(ProjectDirectory));
                DispatcherHelper.Invoke(() => _explorerService.OpenFile(ProjectFile));
            }
            else
            {
                _templateService.RaiseProjectCreated(ProjectFile);
                DispatcherHelper.Invoke(() => _explorerService.RefreshFolder(ProjectDirectory));
            }

            // If README exists, open it
            if (File.Exists(ProjectDirectory + "/README.md"))
            {
                DispatcherHelper.Invoke(() => _explorerService.OpenFile(ProjectDirectory + "/README.md"));
            }

            ReportProjectCreatedEvent();
        }

        public string Title
        {
            get { return "DEEPCRAFT™ Studio - New Project"; }
        }

        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// Closing is never blocked.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Setting Location here also runs CheckLocation. A failed fetch shows an error and closes
        /// the dialog with Cancel; on success the tree is built.
        /// </summary>
        public async void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.TryGetValue("Directory", out string dir))
            {
                Location = dir;
            }
            else
            {
                // Without a Directory parameter, the workspace directory of the solution explorer
                // service resolved from the container is used.
                var solutionService = ContainerLocator.Container.Resolve<ISolutionExplorerService>();
                Location = solutionService.WorkspaceDirectory;
            }

            try
            {
                _templates = await _templateService.FetchTemplates();
            }
            catch (Exception)
            {
                _dialogService.ShowErrorDialog("Failed to fetch project templates. Check your network connection and try again.");
                RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
                return;
            }
            // Builds the first tree once templates exist, using any search text already typed.
            DispatcherHelper.Invoke(SearchTextChanged);
        }

        private void SearchTextChanged()
        {
            if (_templates == null)
            {
                return;
            }
            CreateTree(Filter(SearchText));
        }

        /// <summary>
        /// Rejects a trimmed name that is blank, contains / or \, or contains a character from
        /// Path.GetInvalidPathChars: "a/b" fails, and " Robot " passes as Robot.
        /// </summary>
        protected virtual bool CheckProjectName()
        {
            var projectName = ProjectName.Trim();
            if (string.IsNullOrWhiteSpace(projectName) ||
                    projectName.Contains("/") || projectName.Contains("\\") ||
                    Path.GetInvalidPathChars().Any(projectName.Contains))
            {
                _dialogService.ShowErrorDialog("Please supply a valid name and try again.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// An existing file or folder at ProjectDirectory needs OK to proceed; the package then
        /// unpacks into it, and File.Create overwrites files with matching names.
        /// </summary>
        protected virtual bool CheckProjectDirectory()
        {
            if (File.Exists(ProjectDirectory) || Directory.Exists(ProjectDirectory))
            {
                var answer = _dialogService.ShowQuestionDialog("File or directory " + ProjectDirectory + " do already exist.\nDo you want to continue?", MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "Folder name already in use");
                if (answer.Result != ButtonResult.OK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets LocationMessage when the full Location path does not start with the full workspace
        /// path, and clears it otherwise. Both paths end in a separator, so only whole folders
        /// match.
        /// </summary>
        private bool CheckLocation()
        {
            var solutionService = ContainerLocator.Container.Resolve<ISolutionExplorerService>();
            var workspacePath = Path.GetFullPath(solutionService.WorkspaceDirectory + Path.DirectorySeparatorChar);
            var locationPath = Path.GetFullPath(Location + Path.DirectorySeparatorChar);

            if (!locationPath.StartsWith(workspacePath))
            {
                LocationMessage = "Location is outside your current workspace.\nYour workspace will be changed to this directory.";
                return false;
            }
            LocationMessage = null;
            return true;
        }

        /// <summary>
        /// Case-insensitive substring match on name, description or display path: "audio" matches
        /// DisplayPath Samples/Audio. A blank filter returns all templates.
        /// </summary>
        private IEnumerable<ProjectTemplate> Filter(string filter)
        {
            if (_templates == null)
            {
                return Enumerable.Empty<ProjectTemplate>();
            }
            if (string.IsNullOrWhiteSpace(filter))
            {
                return _templates;
            }
            return _templates.Where(i =>
                    i.Name.Contains(filter, StringComparison.InvariantCultureIgnoreCase) ||
                    i.Description.Contains(filter, StringComparison.InvariantCultureIgnoreCase) ||
                    i.DisplayPath.Contains(filter, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Builds a new tree from display paths: "Samples/Audio" yields root, Samples and Audio,
        /// with the template stored on Audio. Empty segments are dropped, so an empty path stores
        /// the template on the root. leafs holds the folders that directly hold templates, and
        /// firstLeaf is the folder of the first template.
        /// </summary>
        private void CreateTree(IEnumerable<ProjectTemplate> templates)
        {
            var root = new ProjectFolderNode(string.Empty);
            ProjectFolderNode firstLeaf = null;
            HashSet<ProjectFolderNode> leafs = new HashSet<ProjectFolderNode>();

            foreach (var i in templates)
            {
                var tokens = i.DisplayPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

                var node = root;
                foreach (var token in tokens)
                {
                    // A child is added only when no child has that name, so each parent has at
                    // most one match and SingleOrDefault does not throw.
                    var child = node.Children.OfType<ProjectFolderNode>().SingleOrDefault(x => x.Name == token);
                    if (child == null)
                    {
                        child = new ProjectFolderNode(token);
                        node.Children.Add(child);
                        node = child;
                    }
                    else
                    {
                        node = child;
                    }
                }
                node.Templates.Add(i);
                if (firstLeaf == null)
                {
                    firstLeaf = node;
                }
                leafs.Add(node);
              
            }
            Root = root;
            // The tree is built anew, so the folder that holds the selected template is selected.
            // Otherwise the first folder with templates is selected.
            if (SelectedFolder == null || !leafs.Contains(SelectedFolder))
            {
                SelectedFolder = leafs.FirstOrDefault(x => x.Templates.Contains(SelectedTemplate)) ?? firstLeaf;
            }
            // The selection survives only if it is in the selected folder, so a selection found
            // only in another folder is cleared.
            if (SelectedTemplate == null || SelectedFolder == null || !leafs.TryGetValue(SelectedFolder, out var shownFolder) || !shownFolder.Templates.Contains(SelectedTemplate))
            {
                SelectedTemplate = null;
            }
        }

        /// <summary>
        /// A null result means the browser was cancelled, leaving Location unchanged.
        /// </summary>
        private void BrowseLocation()
        {
            var location = _dialogService.ShowOpenDirectoryBrowserDialog(Location);
            if (location == null)
            {
                return;
            }
            Location = location;
        }

        /// <summary>
        /// Reports the template's default name, the selected folder's name and the data choice. The
        /// service may be null, and any exception, including one from a null folder, is swallowed
        /// so reporting never fails the task.
        /// </summary>
        private void ReportProjectCreatedEvent()
        {
            try
            {
                _eventReportingService?.ReportEvent(
                    new ProjectCreatedEvent(
                        new ProjectCreatedEventArgs(
                            SelectedTemplate.DefaultProjectName,
                            SelectedFolder.Name,
                            IncludeProjectData)));
            }
            catch
            {           
            }
        }
    }
}
