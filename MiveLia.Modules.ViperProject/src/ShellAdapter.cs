/*
 * Keeps the studio's shell in step with the application's shell view model, in both directions.
 * The constructor registers the graph file types, a file template and a preferences page,
 * subscribes to explorer and view-model events, and syncs the document, tool and task lists once
 * before following their changes. Two dictionaries map each view model to the shell object made
 * for it, so a later sync can tell added items from removed ones. Explorer events about project
 * and unit files become messages dispatched to the application, while view-model requests become
 * dialogs, output lines or explorer calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.ViperProject.Documents;
using MiveLia.Modules.ViperProject.Explorer;
using MiveLia.Modules.ViperProject.ToolWindows;
using MiveLia.Modules.ViperProject.Views.Settings;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Viper.ViewModels;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Viper.ViewModels.Settings;
using MiveLia.Viper.ViewModels.Tools;
using MiveLia.Wpf.Controls;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using QuaneniaSoftware.Shell;

namespace MiveLia.Modules.ViperProject
{
    /// <summary>
    /// Hands the application's shell view model to the studio's services: each document view model
    /// becomes a shell document, each tool view model a tool window, the property grid goes to the
    /// properties tool and the background tasks to the task list. Project folders and unit files in
    /// the solution explorer are wrapped so they show and act through their view models, and file
    /// changes in the workspace are passed on to the application.
    /// </summary>
    public class ShellAdapter
    {
        /// <summary>
        /// Wherever an extension is compared as a string, case is ignored, so Main.IMUNIT counts as
        /// a unit file.
        /// </summary>
        private const string ProjectFileExtension = ".improjv";
        private const string UnitFileExtension = ".imunit";

        private readonly ISolutionExplorerService _solutionExplorerService;
        private readonly IDocumentService _documentService;
        private readonly IPropertiesService _propertiesService;
        private readonly ISystemDialogService _systemDialogService;
        private readonly IOutputWindowService _outputWindowService;
        private readonly ITaskService _taskService;
        private readonly ViperApplication _viperApplication;
        private readonly ShellViewModel _shellViewModel;
        /// <summary>
        /// Each document view model maps to the wrapper that shows it; OnDocumentViewModelsChanged
        /// diffs the key set against the model's list, and the map links active documents in both
        /// directions.
        /// </summary>
        private readonly Dictionary<DocumentViewModel, IDocumentWrapper> _documents = new();
        private readonly Dictionary<ToolViewModel, NodeExplorerToolWindow> _tools = new();
        /// <summary>
        /// Set while this class itself assigns the shell's active document, so
        /// OnDocumentServicePropertyChanged ignores that echo and does not write the id back.
        /// </summary>
        private bool _isSyncingActiveDocument;

        public ShellAdapter(
            ISolutionExplorerService solutionExplorerService,
            IDocumentService documentService,
            IPropertiesService propertiesService,
            ISystemDialogService systemDialogService,
            IOutputWindowService outputWindowService,
            ITaskService taskService,
            ITemplateBrowserService templateBrowserService,
            IPreferencesService preferencesService,
            ViperApplication viperApplication)
        {
            _solutionExplorerService = solutionExplorerService;
            _documentService = documentService;
            _propertiesService = propertiesService;
            _systemDialogService = systemDialogService;
            _outputWindowService = outputWindowService;
            _taskService = taskService;
            _viperApplication = viperApplication;

            // The graph preferences edit the Wi-Fi boards of the application's board service.
            ContainerLocator.Container.Resolve<IContainerRegistry>().RegisterInstance(
                typeof(IStaticBoardConfigurationService), _viperApplication.ApplicationServices.BoardService.StaticBoardConfiguration);
            preferencesService.Register<GraphSettingsView, GraphSettingsViewModel>();
            // Create hands the chosen path to the application as a message instead of writing the
            // file here; the New File dialog then refreshes the folder and opens the path only if
            // the file exists by then.
            templateBrowserService.FileTemplates.Add(new FileTemplate
            {
                DisplayPath = "/Graph",
                Name = "Native Unit",
                Description = "Create a unit written in C",
                DefaultFileName = "NewUnit" + UnitFileExtension,
                Icon = Images.FromResource("IconsVS/CFile.png", "MiveLia.Wpf"),
                Create = path => _viperApplication.DispatchMessage(new Message.CreateNativeUnitFile(new FileSystemPath(path)))
            });

            // Both kinds of file open through their view models (OnOpeningFile), so their editors
            // name no document type.
            var projectEditor = _solutionExplorerService.RegisterEditor(Guid.Parse("{BB515806-070B-4160-94DA-A34FE0535B73}"), "Graph Project", null);
            // Each extension is tied to the editor registered just before it, so project files
            // pair with the project editor and unit files with the unit editor.
            _solutionExplorerService.SetFileAssociation(ProjectFileExtension, "Graph Project", Images.FromResource("IconsExtra/Logo_64x.png", "MiveLia.Wpf"), projectEditor);
            var unitEditor = _solutionExplorerService.RegisterEditor(Guid.Parse("{0AC933AD-6593-4869-9151-52C324FB7486}"), "Graph Editor", null);
            _solutionExplorerService.SetFileAssociation(UnitFileExtension, "Graph Unit", Images.FromResource("IconsExtra/NetworkParameter_64x.png", "MiveLia.Wpf"), unitEditor);

            // Explorer events are subscribed before the initial workspace message, so a workspace
            // switch after this point still reaches the application through OnWorkspaceChanged.
            _solutionExplorerService.NodeCreated += OnNodeCreated;
            _solutionExplorerService.NodeGetChildren += OnNodeGetChildren;
            _solutionExplorerService.OpeningFile += OnOpeningFile;
            _solutionExplorerService.FileChanged += OnFileChanged;
            _solutionExplorerService.WorkspaceChanged += OnWorkspaceChanged;
            // An empty workspace directory sends nothing; a workspace opened later arrives through
            // WorkspaceChanged.
            if (!string.IsNullOrEmpty(_solutionExplorerService.WorkspaceDirectory))
            {
                _viperApplication.DispatchMessage(new Message.SetWorkspaceDirectory(new FileSystemPath(_solutionExplorerService.WorkspaceDirectory)));
            }

            _shellViewModel = _viperApplication.UserInterface.GetShellViewModel();
            // Dialog and output requests from the view model are forwarded straight to the
            // studio's services.
            _shellViewModel.ShowErrorDialogRequested += message => _systemDialogService.ShowErrorDialog(message);
            _shellViewModel.WriteToOutputWindowRequested += (message, isError) =>
                _outputWindowService.WriteLine(message, isError ? OutputTextDecorationType.Error : OutputTextDecorationType.Info);
            _shellViewModel.OpenDocumentRequested += OnOpenDocumentRequested;
            _shellViewModel.RefreshDirectoryRequested += path => _solutionExplorerService.RefreshFolder(path.Path);
            _shellViewModel.ShowReloadModifiedUnitFileDialogRequested += OnShowReloadModifiedUnitFileDialogRequested;
            _shellViewModel.PropertyChanged += OnShellViewModelPropertyChanged;
            // Active-document changes in the document service flow back into the view model, the
            // reverse of UpdateActiveDocument; the sync flag stops the two directions from
            // looping.
            _documentService.PropertyChanged += OnDocumentServicePropertyChanged;

            // Observe runs each sync at once, so documents, tools and tasks that exist before the
            // adapter is built are shown too.
            Observe(_shellViewModel.Documents, OnDocumentViewModelsChanged);
            Observe(_shellViewModel.ToolWindows, OnToolViewModelsChanged);
            Observe(_shellViewModel.BackgroundTasks, OnBackgroundTasksChanged);
            // The property grid is pushed once now; later changes arrive through
            // OnShellViewModelPropertyChanged.
            UpdatePropertyGrid();
        }

        /// <summary>
        /// Syncs once with what the list holds now, then again on every change.
        /// </summary>
        private static void Observe<T>(IEnumerable<T> items, Action<IEnumerable<T>> sync)
        {
            sync(items);
            if (items is INotifyCollectionChanged notifying)
            {
                // The handler ignores the change details and re-syncs from the whole list, so each
                // sync method has to be a repeatable diff; a list without change notifications is
                // synced only once.
                notifying.CollectionChanged += (_, _) => sync(items);
            }
        }

        #region Documents

        private void OnDocumentViewModelsChanged(IEnumerable<DocumentViewModel> viewModels)
        {
            // Both diffs iterate over ToList snapshots, because the loops add to and remove from
            // _documents while they run.
            var current = viewModels.ToList();
            foreach (var removed in _documents.Keys.Except(current).ToList())
            {
                // Closed by the model: the wrapper must not send a second close when the shell
                // disposes its document.
                var wrapper = _documents[removed];
                _documents.Remove(removed);
                wrapper.OnClosed();
                wrapper.Document.IsOpen = false;
            }

            // Each added view model gets a wrapper whose shell document is appended to the
            // document service; a view model of an unknown type throws in CreateDocument before
            // anything is recorded.
            foreach (var added in current.Except(_documents.Keys).ToList())
            {
                var wrapper = CreateDocument(added);
                _documents.Add(added, wrapper);
                _documentService.Documents.Add(wrapper.Document);
            }

            // Runs after both diffs, so a newly added document can already match ActiveDocumentId.
            UpdateActiveDocument();
        }

        private IDocumentWrapper CreateDocument(DocumentViewModel viewModel)
        {
            // Picks the wrapper by the view model's runtime type; any other type throws
            // ArgumentException, which ends the sync in OnDocumentViewModelsChanged.
            switch (viewModel)
            {
                case CompoundUnitDocumentViewModel compoundUnit:
                    return new CompoundUnitDocument(compoundUnit, _viperApplication);
                case ProjectDocumentViewModel project:
                    return new ProjectDocument(project);
                case ViperSessionDocumentViewModel session:
                    // The session is shown in the timeline's own document, the one its editor opens.
                    _solutionExplorerService.TryGetEditor(TimelineConstants.ImsessionEditorId, out var editor);
                    // Uses the editor registered under the timeline's session id; its DocumentType
                    // is resolved from the container and cast to ITimelineDocument.
                    var timelineDocument = (ITimelineDocument)ContainerLocator.Container.Resolve(editor.DocumentType);
                    return new TimelineDocumentAdapter(timelineDocument, session, _systemDialogService, _outputWindowService, _viperApplication.ProcessFactory);
                case ViperImageCollectionDocumentViewModel imageCollection:
                    return new ImageSessionDocumentAdapter(ContainerLocator.Container.Resolve<IImageSessionDocument>(), imageCollection);
                default:
                    throw new ArgumentException($"No document for {viewModel.GetType().Name}");
            }
        }

        private void OnShellViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShellViewModel.ActiveDocumentId))
            {
                UpdateActiveDocument();
            }
            else if (e.PropertyName == nameof(ShellViewModel.PropertyGrid))
            {
                UpdatePropertyGrid();
            }
        }

        private void UpdateActiveDocument()
        {
            // Looks the active document up by the view model's Id; if no tracked document has that
            // id, or the shell already shows it, nothing is assigned.
            var active = _documents.FirstOrDefault(d => d.Key.Id == _shellViewModel.ActiveDocumentId).Value;
            if (active is not null && !ReferenceEquals(_documentService.ActiveDocument, active.Document))
            {
                // The flag brackets the assignment because setting ActiveDocument raises
                // PropertyChanged, which would otherwise send the same id back to the view model.
                _isSyncingActiveDocument = true;
                _documentService.ActiveDocument = active.Document;
                _isSyncingActiveDocument = false;
            }
        }

        /// <summary>
        /// A document activated in the shell becomes the model's active document; documents of
        /// other modules leave it unchanged.
        /// </summary>
        private void OnDocumentServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IDocumentService.ActiveDocument) || _isSyncingActiveDocument)
                return;

            // Matched by reference to the shell document; a document not created here yields the
            // default pair, whose null Key ends the handler.
            var active = _documents.FirstOrDefault(d => ReferenceEquals(d.Value.Document, _documentService.ActiveDocument));
            if (active.Key is not null && active.Key.Id != _shellViewModel.ActiveDocumentId)
            {
                _shellViewModel.ActiveDocumentId = active.Key.Id;
            }
        }

        private void OnOpenDocumentRequested(FileSystemPath filePath, string extensionOverride)
        {
            // An empty override opens the file by its own extension; otherwise the explorer treats
            // the file as having the given extension.
            if (string.IsNullOrEmpty(extensionOverride))
                _solutionExplorerService.OpenFile(filePath.Path);
            else
                _solutionExplorerService.OpenFileAsExtension(filePath.Path, extensionOverride);
        }

        private void OnShowReloadModifiedUnitFileDialogRequested(ProjectId projectId, DocumentId documentId, FileSystemPath unitFilePath)
        {
            // The checkbox lets one answer cover every changed file; its state is read from the
            // CheckboxChecked result parameter, and only on Yes.
            var result = _systemDialogService.ShowQuestionDialog(
                $"The file {unitFilePath.Path} was changed outside the editor.\nReload it and lose the changes made here?",
                MessageBoxButton.YesNo, showCheckbox: true, checkboxText: "Reload all changed files");
            // Any answer other than Yes, including closing the dialog, is sent as a cancel.
            if (result.Result == Prism.Dialogs.ButtonResult.Yes)
                _viperApplication.DispatchMessage(new Message.OnReloadModifiedUnitFileDialogOk(projectId, documentId, result.Parameters.GetValue<bool>("CheckboxChecked")));
            else
                _viperApplication.DispatchMessage(new Message.OnReloadModifiedUnitFileDialogCancel(projectId, documentId));
        }

        #endregion

        #region Tools, properties and tasks

        private void OnToolViewModelsChanged(IEnumerable<ToolViewModel> viewModels)
        {
            var current = viewModels.ToList();
            // A closed tool is marked closed, taken out of the document service and forgotten, in
            // that order, while its key still finds the window.
            foreach (var removed in _tools.Keys.Except(current).ToList())
            {
                _tools[removed].IsOpen = false;
                _documentService.Tools.Remove(_tools[removed]);
                _tools.Remove(removed);
            }

            // Only node explorer tool view models get a window; other tool types stay untracked
            // and are checked again, and skipped, on every sync.
            foreach (var added in current.Except(_tools.Keys).OfType<NodeExplorerToolViewModel>().ToList())
            {
                var tool = new NodeExplorerToolWindow(added, _documentService, _solutionExplorerService) { IsOpen = true };
                _tools.Add(added, tool);
                _documentService.Tools.Add(tool);
            }
        }

        private void UpdatePropertyGrid()
        {
            // A null property grid leaves the properties tool showing its previous selection.
            if (_shellViewModel.PropertyGrid is { } propertyGrid)
            {
                _propertiesService.SelectedObject = propertyGrid;
            }
        }

        private void OnBackgroundTasksChanged(IEnumerable<BackgroundTaskViewModel> tasks)
        {
            var current = tasks.ToList();
            // Only BackgroundTaskViewModel items are diffed, so task-list entries from other
            // modules stay in place.
            foreach (var removed in _taskService.TaskListItems.OfType<BackgroundTaskViewModel>().Except(current).ToList())
            {
                _taskService.TaskListItems.Remove(removed);
            }

            // Added tasks are appended after the list has been pruned, so a task present in both
            // lists is neither removed nor duplicated.
            foreach (var added in current.Except(_taskService.TaskListItems.OfType<BackgroundTaskViewModel>()).ToList())
            {
                _taskService.TaskListItems.Add(added);
            }
        }

        #endregion

        #region Solution explorer

        private void OnWorkspaceChanged(object sender, OpenWorkspaceEventArgs e)
        {
            _viperApplication.DispatchMessage(new Message.SetWorkspaceDirectory(new FileSystemPath(e.WorkspacePath)));
        }

        /// <summary>
        /// A folder that holds a project file shows as a project, and a unit file as a unit.
        /// </summary>
        private void OnNodeCreated(object sender, TreeNodeCreatedEventArgs e)
        {
            var shellObject = e.ShellObject;
            // Objects already wrapped, virtual objects and objects without a file system path are
            // left unchanged, so a node is wrapped at most once.
            if (shellObject is null || shellObject is IShellObjectWrapper || shellObject.IsVirtual || shellObject.FileSystemPath is not { } path)
                return;

            // Any project file directly in the folder makes the folder a project; the wrapper gets
            // the view-model lookups as delegates, not view models.
            if (shellObject.IsFolder && Directory.Exists(path) && Directory.EnumerateFiles(path, "*" + ProjectFileExtension).Any())
            {
                e.ShellObject = new ViperProjectShellObjectWrapper(_solutionExplorerService.ShellService, shellObject,
                    _viperApplication.FileSystem, _viperApplication.UserInterface.GetProjectShellViewModel);
            }
            else if (!shellObject.IsFolder && string.Equals(Path.GetExtension(path), UnitFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Unit files are matched by extension alone, so the file needs no project around
                // it to show as a unit.
                e.ShellObject = new UnitFileShellObjectWrapper(_solutionExplorerService.ShellService, shellObject,
                    _viperApplication.UserInterface.GetUnitFileShellViewModel);
            }
        }

        /// <summary>
        /// A project shows its node library as its first child.
        /// </summary>
        private void OnNodeGetChildren(object sender, TreeNodeChildrenEventArgs e)
        {
            // The parent is the explorer's own object for the folder; the project wrapper shows its
            // children.
            if (e.Parent is { IsFolder: true, FileSystemPath: { } folder } && Directory.Exists(folder)
                && Directory.EnumerateFiles(folder, "*" + ProjectFileExtension).FirstOrDefault() is { } projectFile
                && !e.Children.OfType<ViperLibraryShellObject>().Any())
            {
                // The children are copied because e.Children is replaced by a new list, not
                // changed in place; the check for an existing library object keeps repeated calls
                // from adding a second one.
                var children = e.Children.ToList();
                // The library view model is fetched lazily through a delegate, for the first
                // project file found in the folder.
                children.Insert(0, new ViperLibraryShellObject(_solutionExplorerService.ShellService,
                    () => _viperApplication.UserInterface.GetLibraryShellViewModel(new FileSystemPath(projectFile))));
                e.Children = children;
            }
        }

        /// <summary>
        /// Project and unit files open through their view models; the explorer opens nothing else
        /// for them.
        /// </summary>
        private void OnOpeningFile(object sender, OpenFileEventArgs e)
        {
            var extension = Path.GetExtension(e.FilePath);
            if (string.Equals(extension, ProjectFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                var projectFile = new FileSystemPath(e.FilePath);
                // The project view model is looked up by the project file's folder; ParentPath is
                // forced non-null, so the file path needs a parent folder.
                var viewModel = _viperApplication.UserInterface.GetProjectShellViewModel(projectFile.ParentPath!.Value);
                // The commands run only when CanExecute allows, but Handled is set either way, so
                // the explorer never opens these files itself.
                if (viewModel.ExpandCommand.CanExecute(projectFile))
                    viewModel.ExpandCommand.Execute(projectFile);
                e.Handled = true;
            }
            else if (string.Equals(extension, UnitFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                var viewModel = _viperApplication.UserInterface.GetUnitFileShellViewModel(new FileSystemPath(e.FilePath));
                if (viewModel.OpenCommand.CanExecute(null))
                    viewModel.OpenCommand.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Passes changes of project files, unit files and folders on to the application.
        /// </summary>
        private void OnFileChanged(object sender, SolutionExplorerMonitorEventArgs e)
        {
            var path = new FileSystemPath(e.Path);
            // OldPath is present only for renames; when it is null, a rename falls through to the
            // later cases.
            var oldPath = e.OldPath is null ? (FileSystemPath?)null : new FileSystemPath(e.OldPath);
            var extension = Path.GetExtension(e.Path);
            var isProject = string.Equals(extension, ProjectFileExtension, StringComparison.OrdinalIgnoreCase);
            var isUnit = string.Equals(extension, UnitFileExtension, StringComparison.OrdinalIgnoreCase);

            // The first matching arm wins: renames are checked before deletions, creations and
            // changes, and folders before project and unit files. E.g. renaming a.improjv to
            // b.improjv gives OnProjectFileRenamed(b, a). A created or changed folder, or any
            // other kind of file, gives null and sends nothing.
            Message message = e.Events switch
            {
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Renamed) && oldPath is { } old && e.IsDirectory => new Message.OnDirectoryRenamed(path, old),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Renamed) && oldPath is { } old && isProject => new Message.OnProjectFileRenamed(path, old),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Renamed) && oldPath is { } old && isUnit => new Message.OnUnitFileRenamed(path, old, false),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Deleted) && e.IsDirectory => new Message.OnDirectoryDeleted(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Deleted) && isProject => new Message.OnProjectFileDeleted(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Deleted) && isUnit => new Message.OnUnitFileDeleted(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Created) && isProject => new Message.OnProjectFileCreated(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Created) && isUnit => new Message.OnUnitFileCreated(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Modified) && isProject => new Message.OnProjectFileModified(path),
                var c when c.HasFlag(SolutionExplorerMonitorChangeType.Modified) && isUnit => new Message.OnUnitFileModified(path),
                _ => null
            };

            // BeginInvoke queues the dispatch without waiting, so the watcher thread is not
            // blocked, and the messages run in the order they were queued.
            if (message is not null)
            {
                // Watcher events come from a worker thread; the application runs on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(() => _viperApplication.DispatchMessage(message));
            }
        }

        #endregion
    }
}
