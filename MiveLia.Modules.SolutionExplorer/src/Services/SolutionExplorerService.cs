/*
 * Manages the workspace folder, the recent workspace and document lists, registered editors and
 * file-extension associations, and opens files into the document service. Opening starts from
 * commands, command-line arguments or jump list entries and goes through OpenFile, which picks an
 * association by extension, to OpenFileWith. OpenFileWith reuses or closes an already open
 * document, records the file as recent, and lets OpeningFile handlers supply a document; otherwise
 * it resolves the editor's document type from the container, raises OpenedFile and adds the result
 * to the document service. Both recent lists are written to settings and mirrored into the Windows
 * jump list whenever they change. Two FileSystemWatcher instances over the workspace feed a
 * concurrent dictionary of pending events keyed by path, and a 100 ms timer publishes each merged
 * entry through FileChanged once its throttle has elapsed.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Shell;
using System.Collections.ObjectModel;
using System.Timers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;

using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Windows.Controls.Shell;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;

using Brirotra;
using Brirotra.Logger;

using MiveLia.Wpf.Utils;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.SolutionExplorer.Properties;
using MiveLia.Modules.TemplateBrowser.Api;


namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// Changing WorkspaceDirectory re-targets the watchers, raises WorkspaceChanged and then rebuilds
/// RootShellObject.
/// </summary>
internal class SolutionExplorerService : BindableBase, ISolutionExplorerService
{
    /// <summary>
    /// Compared with the default value of an extension's key under HKEY_CLASSES_ROOT to decide
    /// whether Windows currently associates that extension with this application.
    /// </summary>
    public const string REGISTRY_KEY = "DEEPCRAFT™ Studio";

    /// <summary>
    /// Created once in SetupJumpList and refilled from both recent collections each time either
    /// collection changes.
    /// </summary>
    private JumpList _jumpList;

    /// <summary>
    /// Loaded once in the constructor and shared by every recent workspace entry, unlike document
    /// entries, which load their own icons by extension.
    /// </summary>
    private ImageSource _folderLargeImage;
    private ImageSource _folderSmallImage;

    private IDocumentService _documentService;
    private ISystemDialogService _dialogService;
    private DocumentReferenceCollection _recentDocuments;
    private DocumentReferenceCollection _recentWorkspaces;
    private string _workspaceDirectory;
    private IShellObject _rootShellObject;

    /// <summary>
    /// Backing delegates for OpeningFile and OpenedFile, invoked directly by OpenFileWith: opening
    /// handlers may claim a file by setting Document, and opened handlers run after the default
    /// document has been created.
    /// </summary>
    private EventHandler<OpenFileEventArgs>? _openingFileEventHandler;
    private EventHandler<OpenFileEventArgs>? _openedFileEventHandler;

    private ObservableCollection<IFileExtensionAssociation> _fileAssociations;
    private ObservableCollection<IEditorConfiguration> _editors;

    public IEnumerable<IFileExtensionAssociation> FileAssociations => _fileAssociations;

    public event EventHandler<OpenFileEventArgs>? OpeningFile
    {
        add { _openingFileEventHandler += value; }
        remove { _openingFileEventHandler -= value; }
    }

    public event EventHandler<OpenFileEventArgs>? OpenedFile
    {
        add { _openedFileEventHandler += value; }
        remove { _openedFileEventHandler -= value; }
    }

    public event EventHandler<ChangeEditorEventArgs>? ChangeEditor;
    public event EventHandler<OpenWorkspaceEventArgs>? WorkspaceChanged;
    public event EventHandler<TreeNodeCreatedEventArgs>? NodeCreated;
    public event EventHandler<TreeNodeChildrenEventArgs>? NodeGetChildren;
    public IShellService ShellService { get; }
    public event EventHandler<MenuOpeningEventArgs>? ExplorerMenuOpening;
    public event EventHandler<WorkspaceOpeningEventArgs>? OpeningWorkspace;


    public IEnumerable<IEditorConfiguration> EditorConfigurations => _editors;
    public IEnumerable<IDocumentReference> RecentWorkspaces => _recentWorkspaces;
    public IEnumerable<IDocumentReference> RecentDocuments => _recentDocuments;

    public ICommand ShowOpenFileDialogCommand { get; }
    public ICommand OpenFileCommand { get; }
    public ICommand OpenFileWithCommand { get; }
    public ICommand OpenRecentFileCommand { get; }
    public ICommand OpenRecentWorkspace { get; }
    public ICommand ShowOpenWorkspaceDialogCommand { get; }
    public ICommand SaveActiveDocumentAsCommand { get; }
    public ShellObjectItemAdapter ItemAdapter { get; }


    public string WorkspaceDirectory
    {
        get => _workspaceDirectory;
        // SetProperty calls OnWorkspaceDirectoryChanged only when the value actually differs, so
        // assigning the current path again neither restarts the watchers nor raises
        // WorkspaceChanged.
        set => SetProperty(ref _workspaceDirectory, value, OnWorkspaceDirectoryChanged);
    }


    public IShellObject RootShellObject
    {
        get { return _rootShellObject; }
        private set { SetProperty(ref _rootShellObject, value); }
    }

    /// <summary>
    /// For internal use only.
    ///
    /// This seems to fix the problem of the project explorer
    /// always pointing to the same folder as someone else's
    /// copy of DEEPCRAFT Studio.
    /// </summary>
    public void RefreshRootShellObject()
    {
        // Builds a new root object from WorkspaceDirectory on every call, so tree lookups such as
        // RefreshFolder and OpenFileWith search the current workspace.
        RootShellObject = ShellService.CreateObjectForParsingName(WorkspaceDirectory);
    }

    /// <summary>
    /// Default delay for created, renamed and changed entries; a pending entry is published on the
    /// first timer tick after EventTime plus its throttle has passed, so a one-second throttle
    /// publishes after about 1.0 to 1.1 seconds.
    /// </summary>
    public TimeSpan EventThrottle { get; set; } = TimeSpan.FromSeconds(1.0);

    public SolutionExplorerService(
        IDocumentService documentService,
        ISystemDialogService dialogService,
        ITemplateBrowserService templates,
        IProcessService processService,
        IPreferencesService preferences
        )
    {
        _documentService = documentService;
        _dialogService = dialogService;
        ShellService = new CustomWindowsShellService(this);


        ItemAdapter = new CustomShellObjectItemAdapter(this, templates, dialogService, preferences);

        _folderLargeImage = ShellIcon.GetLargeFolderIcon().ToImageSource();
        _folderSmallImage = ShellIcon.GetSmallFolderIcon().ToImageSource();

        _recentWorkspaces = new DocumentReferenceCollection();
        // Entries are loaded before the CollectionChanged subscriptions below, so loading neither
        // rewrites settings nor calls UpdateJumpList before SetupJumpList has created _jumpList.
        LoadRecentWorkspaces();

        _recentWorkspaces.CollectionChanged += RecentWorkspacesCollectionChanged;

        _recentDocuments = new DocumentReferenceCollection();

        LoadRecentDocuments();

        _recentDocuments.CollectionChanged += RecentDocumentsCollectionChanged;

        _fileAssociations = new ObservableCollection<IFileExtensionAssociation>();


        // Only this open command has a CanExecute check; the recent-file command skips it so
        // entries whose extension has no association can still reach the Open With dialog.
        OpenFileCommand = new DelegateCommand<object>(ExecuteOpenFile, CanOpenFile);
        OpenRecentFileCommand = new DelegateCommand<object>(ExecuteOpenFile);
        OpenRecentWorkspace = new DelegateCommand<object>(ExecuteOpenRecentWorkspace);
        ShowOpenFileDialogCommand = new DelegateCommand(ShowOpenFileDialog);
        ShowOpenWorkspaceDialogCommand = new DelegateCommand(ShowOpenWorkspaceDialog);
        OpenFileWithCommand = new DelegateCommand<object>(ExecuteOpenFileWith);
        _editors = new ObservableCollection<IEditorConfiguration>();
        // Written to the field directly, so no change handler runs; My Documents stays the
        // workspace until OpenWorkspace or the property setter replaces it.
        _workspaceDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        SaveActiveDocumentAsCommand = new DelegateCommand(ExecuteSaveActiveDocumentAs, CanExecuteSaveActiveDocumentAs);

        documentService.PropertyChanged += DocumentServicePropertyChanged;

        processService.ProcessArguments += ProcessService_ProcessArguments;

        SetupJumpList();

        // Must exist before any watcher event arrives, because every Raise method returns early
        // when the dictionary is null.
        _pendingEvents = new ConcurrentDictionary<string, SolutionExplorerMonitorEventArgs>();
        StartEventWorker();

        // With no watcher yet, this starts both watchers on the default folder; the root shell
        // object is then built from the same directory.
        UpdateFileWatcher();
        RefreshRootShellObject();
    }

    private void OnWorkspaceDirectoryChanged()
    {
        // Restart filewatcher.
        UpdateFileWatcher();

        // Handlers run after the watchers have moved but before the root shell object is rebuilt,
        // so RootShellObject still refers to the previous workspace during this event.
        WorkspaceChanged?.Invoke(this, new OpenWorkspaceEventArgs(_workspaceDirectory));

        RefreshRootShellObject();
    }

    /// <summary>
    /// Accepts either "--workspace &lt;path&gt;", the form written by UpdateJumpList, or a bare
    /// file path; for example "--workspace C:\Work" opens C:\Work, while anything else that is not
    /// an existing file shows an error.
    /// </summary>
    private void ProcessService_ProcessArguments(string args)
    {
        if (args.StartsWith("--workspace "))
        {
            // The range drops the twelve-character prefix, including its single space; the prefix
            // match is case-sensitive.
            OpenWorkspace(args["--workspace ".Length..]);
            return;
        }

        // probably a file then
        if (File.Exists(args))
        {
            OpenFile(args);
            return;
        }

        _dialogService.ShowErrorDialog("Unable to locate the file. It may have been deleted or moved. Please check the file path and try again.");
    }


    public bool TryGetEditor(Guid editorId, out IEditorConfiguration? value)
    {
        // Finds the first editor with a matching Id; RegisterEditor does not check for duplicate
        // ids, so the earliest registration wins.
        value = _editors.FirstOrDefault(x => x.Id == editorId);
        if (value != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Collects the file extensions whose Windows association differs
    /// from the association set in the application.
    /// </summary>
    public void DoEnforceWindowRegistryFileAssociationUpdate()
    {
        HashSet<string> binding = new HashSet<string>();
        HashSet<string> unbinding = new HashSet<string>();

        foreach (var association in _fileAssociations)
        {
            // For example, an association whose WindowAssociation is true for an extension whose
            // registry default value is missing lands in binding, and the opposite case lands in
            // unbinding.
            bool associatedInWindows = HasWindowsAssociation(association.Extension);
            if (association.WindowAssociation != associatedInWindows)
            {
                if (association.WindowAssociation)
                {
                    binding.Add(association.Extension);
                }
                else
                {
                    unbinding.Add(association.Extension);
                }
            }
        }
    }

    internal void RaiseExplorerMenuOpening(MenuOpeningEventArgs eventArgs)
    {
        ExplorerMenuOpening?.Invoke(this, eventArgs);
    }

    private void LoadRecentDocuments()
    {
        if (Settings.Default.RecentFiles == null)
        {
            return;
        }
        // Each saved entry goes through AddRecentDocument, which normalizes the path and loads
        // icons from the extension.
        foreach (var settings in Settings.Default.RecentFiles)
        {
            AddRecentDocument(settings.Path, settings.IsPinned, settings.LastAccess);
        }
    }
    private void LoadRecentWorkspaces()
    {
        if (Settings.Default.RecentWorkspaces == null)
        {
            return;
        }
        foreach (var settings in Settings.Default.RecentWorkspaces)
        {
            AddRecentWorkspace(settings.Path, settings.IsPinned, settings.LastAccess);
        }
    }

    private void RecentDocumentsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Any change replaces the whole settings array with a snapshot of the collection, storing
        // each location's OriginalString so it can be reloaded by LoadRecentDocuments.
        Settings.Default.RecentFiles = _recentDocuments.Select(x => new DocumentReferenceSetting() { IsPinned = x.IsPinned, LastAccess = x.LastOpenedDateTime, Path = x.Location.OriginalString }).ToArray();
        UpdateJumpList();
    }

    private void RecentWorkspacesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Same snapshot as for documents; the workspace entries are reloaded through
        // AddRecentWorkspace at the next start.
        Settings.Default.RecentWorkspaces = _recentWorkspaces.Select(x => new DocumentReferenceSetting() { IsPinned = x.IsPinned, LastAccess = x.LastOpenedDateTime, Path = x.Location.OriginalString }).ToArray();
        UpdateJumpList();
    }

    private void SetupJumpList()
    {
        _jumpList = new JumpList();
        // Attaches the list to the running application, so Application.Current must already exist
        // when the service is constructed.
        JumpList.SetJumpList(System.Windows.Application.Current, _jumpList);
    }

    private void UpdateJumpList()
    {
        // The list is rebuilt from scratch, with all workspaces first and then all documents, each
        // group under its own category.
        _jumpList.JumpItems.Clear();

        foreach (var workspace in _recentWorkspaces)
        {
            JumpTask item = new JumpTask();
            item.ApplicationPath = Environment.ProcessPath;
            // Uses the same prefix that ProcessService_ProcessArguments strips when the
            // application is started again from this entry.
            item.Arguments = "--workspace " + workspace.Location.OriginalString;
            item.Title = Path.GetFileName(workspace.Location.OriginalString);
            item.Description = workspace.Location.OriginalString;
            item.CustomCategory = "Workspaces";
            _jumpList.JumpItems.Add(item);
        }

        foreach (var document in _recentDocuments)
        {
            JumpTask item = new JumpTask();
            item.ApplicationPath = Environment.ProcessPath;
            // A document entry passes its bare path, which ProcessService_ProcessArguments treats
            // as a file to open.
            item.Arguments = document.Location.OriginalString ?? "";
            item.Title = document.Name;
            item.Description = document.Location.OriginalString;
            item.CustomCategory = "Documents";
            _jumpList.JumpItems.Add(item);
        }

        // Nothing in JumpItems reaches the shell until Apply is called.
        _jumpList.Apply();
    }

    private void DocumentServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IDocumentService.ActiveDocument))
        {
            ((DelegateCommand)SaveActiveDocumentAsCommand).RaiseCanExecuteChanged();
        }
    }

    private bool CanExecuteSaveActiveDocumentAs()
    {
        return _documentService.ActiveDocument is IFileDocument;
    }


    private async void ExecuteSaveActiveDocumentAs()
    {
        if (_documentService.ActiveDocument is IFileDocument doc)
        {
            // A blank FileName yields a null directory so the dialog opens in its default folder;
            // otherwise a relative name is resolved against the current directory first.
            var dir = string.IsNullOrWhiteSpace(doc.FileName) ? null : Path.GetDirectoryName(Path.GetFullPath(doc.FileName));
            var file = Path.GetFileName(doc.FileName);
            var filter = GetGlobalFileFilter(includeAllFiles: true);

            var newPath = _dialogService.ShowSaveFileBrowserDialog(filter, dir, file);
            if (newPath != null)
            {
                // The document is renamed before the save starts, so the new path is in place
                // while SaveAsync runs.
                doc.FileName = Path.GetFullPath(newPath);
                await doc.SaveAsync();
            }
        }
    }

    public void OpenLastWorkspace()
    {
        // Does nothing when the saved directory is blank or no longer exists, so startup does not
        // show an error for a removed workspace.
        var dir = Settings.Default.LastWorkspaceDirectory;
        if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
        {
            OpenWorkspace(dir);
        }
    }

    private void ShowOpenWorkspaceDialog()
    {
        var folder = _dialogService.ShowOpenDirectoryBrowserDialog();
        if (!string.IsNullOrWhiteSpace(folder))
        {
            OpenWorkspace(folder);
        }
    }

    public void RefreshFolder(string path)
    {
        var root = RootShellObject;
        if (root == null)
        {
            return;
        }

        // Paths not found under the current root are ignored, as is a call made before any root
        // exists.
        var item = root.FindShellObject(new FileSystemPath(path));
        if (item != null)
        {
            item.RefreshChildren();
        }
    }

    public IEditorConfiguration RegisterEditor(Guid id, string name, Type document, params object[] arguments)
    {
        var editor = new EditorConfiguration(id, name, document, arguments);
        // Registration only adds the editor to the list; an editor is used only once
        // SetFileAssociation links it to an extension or it is passed to OpenFileWith.
        _editors.Add(editor);
        return editor;
    }

    public void OpenWorkspace(string path)
    {
        // Normalizing first makes the recent entry, the event, WorkspaceDirectory and the saved
        // setting all use the same absolute path.
        path = Path.GetFullPath(path);
        if (!Directory.Exists(path))
        {
            _dialogService.ShowErrorDialog("Unable to locate the workspace. It may have been deleted or moved. Please check and try again.");
            return;
        }

        AddRecentWorkspace(path);

        // Raised before WorkspaceDirectory changes, so handlers still see the previous workspace
        // and its watchers.
        OpeningWorkspace?.Invoke(this, new WorkspaceOpeningEventArgs(path));

        WorkspaceDirectory = path;

        Settings.Default.LastWorkspaceDirectory = path;
    }

    private void ShowOpenFileDialog()
    {
        var filter = GetGlobalFileFilter(includeAllFiles: true);
        var file = _dialogService.ShowOpenFileBrowserDialog(filter);
        if (!string.IsNullOrWhiteSpace(file))
        {
            OpenFile(file);
        }
    }


    /// <summary>
    /// For associations ".txt" named Text and "Makefile" named Make, the result is the combined
    /// entry for "*.txt;Makefile", then "All files (*.*)|*.*", then "Text (*.txt)|*.txt|Make
    /// (Makefile)|Makefile", every pair joined with '|'.
    /// </summary>
    public string GetGlobalFileFilter(bool includeAllFiles)
    {
        var filters = new List<string>();

        var known = string.Join(';', FileAssociations.Select(FormatExtensionFilter));
        filters.Add($"DEEPCRAFT™ Studio Files ({known})|{known}");

        if (includeAllFiles)
        {
            filters.Add("All files (*.*)|*.*");
        }

        foreach (var filter in FileAssociations)
        {
            filters.Add($"{filter.Name} ({FormatExtensionFilter(filter)})|{FormatExtensionFilter(filter)}");
        }

        // for Open File Dialog
        return string.Join('|', filters);
    }

    /// <summary>
    /// A dotted extension such as ".TXT" becomes the pattern "*.txt", while an entry without a
    /// leading dot, such as a bare file name, is returned unchanged and matches only that name.
    /// </summary>
    private static string FormatExtensionFilter(IFileExtensionAssociation extension)
    {
        if (extension.Extension.Trim().StartsWith('.'))
        {
            return "*" + extension.Extension.ToLower();
        }
        return extension.Extension;
    }

    private bool CanOpenFile(object arg)
    {
        // Enabled only for paths whose extension, or bare name when the path has no dot, has a
        // registered association.
        var path = GetFilePath(arg);
        if (path != null)
        {
            var extension = GetExtensionOrFileName(path);
            return GetFileBindingByExtension(extension) != null;
        }
        return false;
    }


    private void ExecuteOpenFileWith(object arg)
    {
        // Expects a two-element tuple of (path string, editor configuration); any other shape is
        // ignored without a message.
        if (arg is ITuple tuple && tuple.Length == 2)
        {
            if (tuple[0] is string path)
            {
                if (tuple[1] is IEditorConfiguration editor)
                {
                    OpenFileWith(path, editor);
                }
            }
        }
    }

    private void ExecuteOpenRecentWorkspace(object arg)
    {
        var path = GetFilePath(arg);
        if (!string.IsNullOrWhiteSpace(path))
        {
            OpenWorkspace(path);
        }
    }

    private void ExecuteOpenFile(object arg)
    {
        // A null path means the argument was not a Uri, string, document reference or shell
        // object.
        var path = GetFilePath(arg);

        if (path == null)
        {
            _dialogService.ShowErrorDialog("No Editor was found for this file extension.\nYou can manage file associations in the Preferences dialog.");
            return;
        }

        OpenFile(path);
    }

    private string? GetFilePath(object item)
    {
        // Uri and document references contribute their LocalPath and shell objects their file
        // system path; any other type yields null.
        return item switch
        {
            Uri uri => uri.LocalPath,
            string s => s,
            IDocumentReference doc => doc.Location.LocalPath,
            IShellObject o => o.FileSystemPath,
            _ => null
        };
    }

    private void AddRecentDocument(string path, bool? isPinned = null, DateTime? accessTime = null)
    {
        // Stored as an absolute path so the Uri below is absolute and the entry can be matched by
        // LocalPath in OpenFileWith.
        path = Path.GetFullPath(path);
        DocumentReference doc = new DocumentReference()
        {
            Name = Path.GetFileName(path),
            Location = new Uri(path),
            LastOpenedDateTime = accessTime ?? DateTime.Now,
            IsPinned = isPinned ?? false,
            Description = Path.GetDirectoryName(path),
            ImageSourceSmall = ShellIcon.GetSmallIconFromExtension(Path.GetExtension(path)).ToImageSource(),
            ImageSourceLarge = ShellIcon.GetLargeIconFromExtension(Path.GetExtension(path)).ToImageSource(),
        };
        _recentDocuments.Add(doc);
    }

    private void AddRecentWorkspace(string path, bool? isPinned = null, DateTime? accessTime = null)
    {
        // The path is used as given; OpenWorkspace passes a full path, and new Uri throws for a
        // relative one.
        DocumentReference doc = new DocumentReference()
        {
            Name = path,
            Location = new Uri(path),
            LastOpenedDateTime = accessTime ?? DateTime.Now,
            IsPinned = isPinned ?? false,
            Description = "Workspace",
            ImageSourceSmall = _folderSmallImage,
            ImageSourceLarge = _folderLargeImage,
        };
        _recentWorkspaces.Add(doc);
    }

    private static bool HasWindowsAssociation(string extension)
    {
        using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension))
        {
            // A missing key, a missing default value or any other value all count as not
            // associated.
            return key?.GetValue(null)?.ToString() == REGISTRY_KEY;
        }
    }

    public IFileExtensionAssociation SetFileAssociation(string extension, string name, ImageSource icon, IEditorConfiguration editor)
    {
        // The association starts out mirroring the registry state at the time of registration.
        var bind = HasWindowsAssociation(extension);
        var file = new FileExtensionAssociation(extension, name, icon, bind, editor);
        _fileAssociations.Add(file);
        return file;
    }

    /// <summary>
    /// Gets the path's extension or just name if no extension is found.
    /// </summary>
    private static string GetExtensionOrFileName(string path)
    {
        // For example "C:\Docs\Report.TXT" gives ".txt", while "C:\Docs\Makefile" gives
        // "Makefile", so extensionless files can be associated by name.
        if (path.Contains('.'))
        {
            return Path.GetExtension(path).ToLower();
        }
        return Path.GetFileName(path);
    }

    public IFileDocument? OpenFile(string path, params object[]? args)
    {
        // Lowercase extensions from GetExtensionOrFileName are then compared exactly with the
        // registered Extension strings.
        return OpenFileAsExtension(path, GetExtensionOrFileName(path), args);
    }

    /// <summary>
    /// A way to get a file assocation bade on the extension instead of
    /// the actual path/file name.
    /// </summary>
    /// <param name="extension"></param>
    /// <returns></returns>
    public IFileExtensionAssociation? GetFileBindingByExtension(string extension)
    {
        // An exact, case-sensitive comparison that returns the first matching association when
        // several share an extension.
        return FileAssociations.FirstOrDefault(x => x.Extension == extension);
    }

    /// <summary>
    /// This opens a file with the editor associated with the specified
    /// extension instead of the extension of the path. If no association
    /// is found the Open With dialog is shown.
    /// </summary>
    public IFileDocument? OpenFileAsExtension(string path, string extension, params object[]? args)
    {
        try
        {
            var association = GetFileBindingByExtension(extension);
            if (association != null)
            {
                return OpenFileWith(path, association.Editor, args);
            }
            // With no association the Open With dialog receives the path and arguments, and this
            // method returns null.
            _dialogService.ShowDialog("MiveLia/Modules/SolutionExplorer/Dialogs/OpenWithDialog", new DialogParameters
            {
                {"FilePath", path },
                {"Arguments", args }
            }, null);
        }
        catch (Exception e)
        {
            // Errors from lookup or the dialog are shown and logged rather than thrown, and the
            // method returns null.
            _dialogService.ShowErrorDialog(e.Message);
            AppLog.Write(nameof(SolutionExplorerService), e, Brirotra.Logger.Severity.Error);
        }
        return null;
    }

    /// <summary>
    /// Check if a document's type and languge matches the editor.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="editor"></param>
    /// <returns>true otherwise false if the arguments don't match</returns>
    private static bool IsDocumentOpenedWithEditor(IFileDocument document, IEditorConfiguration editor)
    {
        var documentType = document.GetType();

        // A null DocumentType accepts any document type.
        if (editor.DocumentType != null && documentType != editor.DocumentType)
        {
            return false;
        }

        // For text editor documents the language must also appear among the editor's arguments, so
        // the same document class opened with another language counts as a different editor.
        if (document is EditorDocument textEditor && !editor.Arguments.Contains(textEditor.Language))
        {
            return false;
        }

        return true;
    }

    public void RaiseNodeGetChildren(TreeNodeChildrenEventArgs eventArgs)
    {
        NodeGetChildren?.Invoke(this, eventArgs);
    }

    public void RaiseNodeCreated(TreeNodeCreatedEventArgs eventArgs)
    {
        NodeCreated?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Open a file with a specific editor.
    /// </summary>
    /// <param name="path">file path</param>
    /// <param name="editor">the specified editor</param>
    /// <param name="args">editor constructor parameters</param>
    /// <returns></returns>
    public IFileDocument? OpenFileWith(string path, IEditorConfiguration editor, params object[]? args)
    {
        try
        {
            path = Path.GetFullPath(path);

            if (!File.Exists(path))
            {
                // A missing file is also dropped from the recent list, so a stale recent entry
                // disappears after one attempt.
                _dialogService.ShowInfoDialog("File not found:\n" + path);
                // Remove old file if it no longer exists.
                _recentDocuments.RemoveAll(x => x.Location.LocalPath == path);
                return null;
            }

            // Matches on the full path; SingleOrDefault throws when two open documents share it,
            // which the outer catch turns into an error dialog.
            var opened = _documentService.Documents.OfType<IFileDocument>().SingleOrDefault(x => x.FileName == path);

            // Active the document if it has the same arguments.
            if (opened != null)
            {
                if (IsDocumentOpenedWithEditor(opened, editor))
                {
                    // Reusing the open document forwards only caller arguments, and only when
                    // there are any.
                    if (args.Length != 0)
                    {
                        opened.UpdateArgs(args);
                    }
                    opened.IsActive = true;
                    return opened;
                }

                // A document open in another editor is closed before reopening; an unmodified one
                // is simply closed, a modified one first needs a decision.
                if (opened.IsModified)
                {
                    var ce = new ChangeEditorEventArgs(path, opened, editor);
                    ChangeEditor?.Invoke(this, ce);

                    // ChangeEditor handlers may cancel the switch, which keeps and activates the
                    // existing document.
                    if (ce.Cancel)
                    {
                        opened.IsActive = true;
                        return opened;
                    }
                    // Result blocks until the dialog answers; Yes saves, No discards changes, and
                    // any other answer leaves the document open and returns null.
                    var result = _dialogService.ShowQuestionDialog("Do you want to save the current document and open it with " + editor.Name + "?", MessageBoxButton.YesNo, "_Save", "_Discard changes", "_OK", "_Cancel", "Do this for all items", false, null, "Save document").Result;
                    switch (result)
                    {
                        case ButtonResult.Yes:
                            try
                            {
                                // Saves may continue on the UI thread, so the dispatcher keeps
                                // running while the save is waited for.
                                var save = opened.SaveAsync();
                                var frame = new System.Windows.Threading.DispatcherFrame();
                                // The continuation ends the nested frame on a thread pool thread,
                                // so PushFrame returns once the save finishes while the dispatcher
                                // keeps processing work in between.
                                save.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                                System.Windows.Threading.Dispatcher.PushFrame(frame);
                                // Rethrows a failed save so the catch below keeps the old document
                                // open and reports the error.
                                save.GetAwaiter().GetResult();
                                opened.IsOpen = false;
                            }
                            catch (Exception e)
                            {
                                opened.IsActive = true;
                                _dialogService.ShowErrorDialog(e.Message);
                                return null;
                            }
                            break;
                        case ButtonResult.No:
                            opened.IsModified = false;
                            opened.IsOpen = false;
                            break;
                        default:
                            return null;
                    }
                }
                else
                {
                    opened.IsOpen = false;
                }
            }

            // Recorded before any handler runs, so the file appears in the recent list even if no
            // document ends up being created.
            AddRecentDocument(path, isPinned: false);


            // Editor arguments come first, followed by the caller's arguments.
            var eventArgs = new OpenFileEventArgs(editor, path, editor.Arguments.Concat(args));

            // Always add a shell object if none is inside args.
            if (!eventArgs.Args.OfType<IShellObject>().Any())
            {
                // Prefers the node already in the workspace tree so handlers share it, and falls
                // back to a fresh shell object for files outside the workspace.
                var file = RootShellObject?.FindShellObject(new FileSystemPath(path));
                file ??= ShellService.CreateObjectForParsingName(path);
                eventArgs.Args.Add(file);
            }

            _openingFileEventHandler?.Invoke(this, eventArgs);

            // If nothing claims this file then blantantly open it anyway.
            if (eventArgs.Document == null)
            {
                if (editor?.DocumentType is not null)
                {
                    // Default creation resolves the editor's document type from the container and
                    // loads the file with every collected argument, including the shell object.
                    eventArgs.Document = (IFileDocument)ContainerLocator.Container.Resolve(editor.DocumentType);
                    eventArgs.Document.LoadFile(path, eventArgs.Args.ToArray());
                }
            }

            // Allow modules to set handled to stop default processing
            _openedFileEventHandler?.Invoke(this, eventArgs);

            // Only a created document is added and activated; when none exists and no handler set
            // Handled, the user is told no viewer matched.
            if (eventArgs.Document != null)
            {
                _documentService.Documents.Add(eventArgs.Document);
                eventArgs.Document.IsActive = true;
            }
            else if (!eventArgs.Handled)
            {
                _dialogService.ShowInfoDialog("No matching viewer found for file\n" + path);
            }
            return eventArgs.Document;
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message);
            AppLog.Write(nameof(SolutionExplorerService), e, Severity.Error);
        }
        return null;
    }

    #region File Watcher

    /// <summary>
    /// Occurs for any file system events occuring within the current workspace.
    /// </summary>
    public event EventHandler<SolutionExplorerMonitorEventArgs>? FileChanged
    {
        add { _fileChangedEventHandler += value; }
        remove { _fileChangedEventHandler -= value; }
    }

    /// <summary>
    /// Restarts the file watcher path.
    ///
    /// This must be called when WorkspaceDirectory changes.
    /// </summary>
    private void UpdateFileWatcher()
    {
        // The first call creates both watchers; later calls only move their paths, keeping
        // subscriptions and raising enabled.
        if (_fileWatcher == null)
        {
            StartFileWatcher();
        }
        else
        {
            _fileWatcher.Path = _workspaceDirectory;
            _directoryWatcher.Path = _workspaceDirectory;
        }
    }

    /// <summary>
    /// Starts the file watcher for the workspace directory.
    ///
    /// This should only be called once for each shell directory.
    /// </summary>
    public void StartFileWatcher()
    {
        // During construction RootShellObject is still null here, so only the two watchers start.
        if (RootShellObject?.IsWatching == false)
        {
            RootShellObject?.StartWatching();
        }

        if (_fileWatcher != null)
        {
            // Call StopFileWatcher first; UpdateFileWatcher avoids this by reusing watchers that
            // already exist.
            throw new InvalidOperationException("Existing file watcher must be stopped before starting a new one.");
        }

        _fileWatcher = new FileSystemWatcher(_workspaceDirectory)
        {
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
        };

        _fileWatcher.Created += OnFileCreated;
        _fileWatcher.Deleted += OnFileDeleted;
        _fileWatcher.Renamed += OnFileRenamed;
        _fileWatcher.Changed += OnFileChanged;
        _fileWatcher.EnableRaisingEvents = true;

        // Seperate watcher for directorys.
        _directoryWatcher = new FileSystemWatcher(_workspaceDirectory)
        {
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.DirectoryName,
        };

        _directoryWatcher.Created += OnDirectoryCreated;
        _directoryWatcher.Deleted += OnDirectoryDeleted;
        _directoryWatcher.Renamed += OnDirectoryRenamed;
        _directoryWatcher.EnableRaisingEvents = true;
    }

    public void StopFileWatcher()
    {
        if (RootShellObject?.IsWatching == true)
        {
            RootShellObject?.StopWatching();
        }

        if (_fileWatcher != null)
        {
            // Handlers are detached before disposal, and both fields are cleared so
            // StartFileWatcher or UpdateFileWatcher can create new watchers later.
            _fileWatcher.Created -= OnFileCreated;
            _fileWatcher.Deleted -= OnFileDeleted;
            _fileWatcher.Renamed -= OnFileRenamed;
            _fileWatcher.Changed -= OnFileChanged;

            _fileWatcher?.Dispose();
            _fileWatcher = null;
        }

        if (_directoryWatcher != null)
        {
            _directoryWatcher.Created -= OnDirectoryCreated;
            _directoryWatcher.Deleted -= OnDirectoryDeleted;
            _directoryWatcher.Renamed -= OnDirectoryRenamed;

            _directoryWatcher?.Dispose();
            _directoryWatcher = null;
        }
    }

    private FileSystemWatcher? _directoryWatcher;
    private FileSystemWatcher? _fileWatcher;

    /// <summary>
    /// Holds one merged entry per full path; watcher callbacks write to it from their threads while
    /// the timer reads and removes entries from another.
    /// </summary>
    private readonly ConcurrentDictionary<string, SolutionExplorerMonitorEventArgs>? _pendingEvents;

    private EventHandler<SolutionExplorerMonitorEventArgs>? _fileChangedEventHandler;

    private void StartEventWorker()
    {
        // A System.Timers.Timer raises Elapsed on a thread pool thread, so FileChanged subscribers
        // are called off the UI thread.
        System.Timers.Timer timer = new System.Timers.Timer(100.0);
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }

    /// <summary>
    /// Timer callback for publishing throttled file system events.
    /// </summary>
    private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        if (_pendingEvents == null)
        {
            return;
        }

        // Enumerating a ConcurrentDictionary tolerates entries added or updated by watcher threads
        // during the loop.
        foreach (var pe in _pendingEvents)
        {
            var args = pe.Value;
            if (args.EventTime + args.Throttled < DateTime.UtcNow)
            {
                // ETA reached, publish this event!
                if (_pendingEvents.TryRemove(pe.Key, out var pending))
                {
                    AppLog.WriteDebug("SolutionExplorerFileWatcher", $"{pending.Path}\n{pending.Events}");
                    // An entry that was created and then deleted before its throttle ran out is
                    // removed without being published.
                    if (pending.WasTemporary)
                    {
                        return;
                    }
                    _fileChangedEventHandler?.Invoke(this, pending);
                }
            }
        }
    }

    /// <summary>
    /// Callback for when a file is changed.
    /// </summary>
    private void OnFileChanged(object? sender, FileSystemEventArgs e)
    {
        // Change notifications for paths that no longer exist are dropped; the size is sent as -1
        // because it is not read here.
        if (File.Exists(e.FullPath))
        {
            RaiseModified(false, e.FullPath, DateTime.UtcNow, -1, EventThrottle);
        }
    }

    private void OnFileRenamed(object? sender, RenamedEventArgs e)
    {
        RaiseRenamed(false, e.OldFullPath, e.FullPath, DateTime.UtcNow);
    }

    private void OnFileDeleted(object? sender, FileSystemEventArgs e)
    {
        RaiseDeleted(false, e.FullPath, DateTime.UtcNow);
    }

    private void OnFileCreated(object? sender, FileSystemEventArgs e)
    {
        // The file may already be gone by the time the event is handled, in which case nothing is
        // queued.
        var info = new FileInfo(e.FullPath);
        if (!info.Exists)
        {
            return;
        }

        if (info.Attributes.HasFlag(FileAttributes.Directory))
        {
            return;
        }

        RaiseCreated(false, e.FullPath, DateTime.UtcNow, info.Length);
    }

    // Directory watcher events also catches creations of all sub directories.
    private void OnDirectoryCreated(object? sender, FileSystemEventArgs e)
    {
        var dir = new DirectoryInfo(e.FullPath);
        if (!dir.Exists)
        {
            return;
        }

        // Besides the directory itself, everything already inside it is enumerated and queued as
        // created, with directories flagged and files carrying their length.
        RaiseCreated(true, e.FullPath, DateTime.UtcNow, -1);

        try
        {
            foreach (var entry in dir.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if (entry is DirectoryInfo d)
                {
                    RaiseCreated(true, entry.FullName, DateTime.UtcNow, -1);
                    continue;
                }

                if (entry is FileInfo f)
                {
                    RaiseCreated(false, entry.FullName, DateTime.UtcNow, f.Length);
                }
            }
        }
        catch (IOException ioe)
        {
            // Enumeration errors are logged; entries queued before the failure stay pending.
            AppLog.WriteError("SolutionExplorerFileWatcher", ioe.Message);
        }
    }

    private void OnDirectoryDeleted(object? sender, FileSystemEventArgs e)
    {
        RaiseDeleted(true, e.FullPath, DateTime.UtcNow);
    }

    private void OnDirectoryRenamed(object? sender, RenamedEventArgs e)
    {
        RaiseRenamed(true, e.OldFullPath, e.FullPath, DateTime.UtcNow);
    }

    private void RaiseModified(bool isDirectory, string path, DateTime modified, long size, TimeSpan throttle)
    {
        if (_pendingEvents == null)
        {
            return;
        }

        // An existing entry is merged rather than replaced: EventTime restarts, the Modified flag
        // is added, and the throttle may only shrink.
        if (_pendingEvents.TryGetValue(path, out var args))
        {
            // Update fields for event
            args.EventTime = DateTime.UtcNow;
            args.Modified = modified;
            args.Size = size;
            args.Events |= SolutionExplorerMonitorChangeType.Modified;

            // Reduce to the given throttle
            if (args.Throttled > throttle)
            {
                args.Throttled = throttle;
            }
        }
        else
        {
            // For example, a first write to a file creates an entry published about one
            // EventThrottle later unless further writes keep resetting EventTime.
            args = new SolutionExplorerMonitorEventArgs(SolutionExplorerMonitorChangeType.Modified, DateTime.UtcNow, throttle, path, isDirectory, size, modified);
            _pendingEvents[path] = args;
        }
    }

    private void RaiseDeleted(bool isDirectory, string path, DateTime deletedTime)
    {
        if (_pendingEvents == null)
        {
            return;
        }

        // Remove almost immediately as no longer depends on the file system entry.
        var throttle = TimeSpan.FromMilliseconds(1);

        if (_pendingEvents.TryGetValue(path, out var args))
        {
            // Update fields for event
            args.EventTime = DateTime.UtcNow;
            args.Modified = deletedTime;
            args.Size = 0;
            args.Events |= SolutionExplorerMonitorChangeType.Deleted;
            // For example, a file created and deleted within one throttle ends up with Created and
            // Deleted set, is marked temporary, and is discarded by the timer.
            args.WasTemporary = args.Events.HasFlag(SolutionExplorerMonitorChangeType.Created);

            // Reduce throttle to remove event
            if (args.Throttled > throttle)
            {
                args.Throttled = throttle;
            }
        }
        else
        {
            // Size is -1 for a deletion that had no pending entry, but 0 when merged into an
            // existing one.
            args = new SolutionExplorerMonitorEventArgs(SolutionExplorerMonitorChangeType.Deleted, DateTime.UtcNow, throttle, path, isDirectory, -1, deletedTime);
            _pendingEvents[path] = args;
        }
    }

    private void RaiseCreated(bool isDirectory, string path, DateTime createdTime, long size)
    {
        if (_pendingEvents == null)
        {
            return;
        }

        if (_pendingEvents.TryGetValue(path, out var args))
        {
            // Update fields for event
            args.EventTime = DateTime.UtcNow;
            args.Modified = createdTime;
            args.Size = 0;
            args.Events |= SolutionExplorerMonitorChangeType.Created;
            // A recreation, such as delete followed by create, clears the temporary mark and
            // raises the throttle back to at least EventThrottle, so it is published.
            args.WasTemporary = false;

            // Extend to the minimum amount
            if (args.Throttled < EventThrottle)
            {
                args.Throttled = EventThrottle;
            }
        }
        else
        {
            args = new SolutionExplorerMonitorEventArgs(SolutionExplorerMonitorChangeType.Created, DateTime.UtcNow, EventThrottle, path, isDirectory, size, createdTime);
            _pendingEvents[path] = args;
        }
    }

    private void RaiseRenamed(bool isDirectory, string oldPath, string path, DateTime renamedTime)
    {
        if (_pendingEvents == null)
        {
            return;
        }

        // Renames with an empty old or new path are ignored.
        if (string.IsNullOrWhiteSpace(oldPath))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // Entries are keyed by the new path, and OldPath records where the item came from; a later
        // rename of the same path overwrites OldPath.
        if (_pendingEvents.TryGetValue(path, out var args))
        {
            // Update fields for event
            args.EventTime = DateTime.UtcNow;
            args.Modified = renamedTime;
            args.Size = 0;
            args.Events |= SolutionExplorerMonitorChangeType.Renamed;
            args.OldPath = oldPath;

            // Extend to the minimum amount
            if (args.Throttled < EventThrottle)
            {
                args.Throttled = EventThrottle;
            }
        }
        else
        {
            args = new SolutionExplorerMonitorEventArgs(SolutionExplorerMonitorChangeType.Renamed, DateTime.UtcNow, EventThrottle, path, isDirectory, -1, renamedTime, oldPath);
            _pendingEvents[path] = args;
        }
    }
    #endregion
}
