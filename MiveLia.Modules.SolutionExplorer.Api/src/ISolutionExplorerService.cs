using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls.Shell;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// The solution explorer Pane shows current information about the current workspace
/// </summary>
public interface ISolutionExplorerService
{
    /// <summary>
    /// Every combination of extension and editor
    /// </summary>
    IEnumerable<IFileExtensionAssociation> FileAssociations { get; }
    /// <summary>
    /// Service for showing shell objects.
    /// </summary>
    IShellService ShellService { get; }
    /// <summary>
    /// Event fired when the SolutionExplorer context menu is opening.
    /// </summary>
    event EventHandler<MenuOpeningEventArgs> ExplorerMenuOpening;
    /// <summary>
    /// Item adapter used by the shell tree.
    /// </summary>
    ShellObjectItemAdapter ItemAdapter { get; }
    /// <summary>
    /// The path of the current working directory
    /// </summary>
    string WorkspaceDirectory { get; }
    /// <summary>
    /// First shell object of the tree
    /// </summary>
    IShellObject RootShellObject { get; }
    /// <summary>
    /// Set the root shell item in the tree based on the WorkspaceDirectory
    /// </summary>
    void RefreshRootShellObject();
    /// <summary>
    /// Time that has to pass since the last event to trigger an event from the service.
    /// </summary>
    TimeSpan EventThrottle { get; }
    /// <summary>
    /// Event fired when a file or folder changes on disk
    /// </summary>
    event EventHandler<SolutionExplorerMonitorEventArgs> FileChanged;
    /// <summary>
    /// Event fired when a file has been selected to open in the SolutionExplorer
    /// </summary>
    event EventHandler<OpenFileEventArgs> OpeningFile;
    /// <summary>
    /// Event fired when a file has been opened or an existing document activated
    /// </summary>
    event EventHandler<OpenFileEventArgs> OpenedFile;
    /// <summary>
    /// Event fired when an editor was changed on a file
    /// </summary>
    event EventHandler<ChangeEditorEventArgs> ChangeEditor;
    /// <summary>
    /// Event fired when the workspace has been changed and loaded
    /// </summary>
    event EventHandler<OpenWorkspaceEventArgs> WorkspaceChanged;
    /// <summary>
    /// Event fired when a new node has been created in the shell
    /// </summary>
    event EventHandler<TreeNodeCreatedEventArgs> NodeCreated;
    /// <summary>
    /// Event fired when the Tree needs entries for a node
    /// </summary>
    /// <remarks>
    /// Only called when EnableVirtualChildNode has been set to true
    /// Hook into this event whenever virtualized subnodes are necessary and return a list of nodes.
    /// Suppresses children from being added the item.children.
    /// <see cref="https://quaneniasoftware.com/guide/shell/controls/tree/#virtualizing"/>
    /// </remarks>
    event EventHandler<TreeNodeChildrenEventArgs> NodeGetChildren;
    /// <summary>
    /// Event fired when a new workspace or solution file is opened
    /// </summary>
    event EventHandler<WorkspaceOpeningEventArgs> OpeningWorkspace;

    /// <summary>
    /// The registered editor configurations
    /// </summary>
    IEnumerable<IEditorConfiguration> EditorConfigurations { get; }
    /// <summary>
    /// List of the last opened workspaces
    /// </summary>
    IEnumerable<IDocumentReference> RecentWorkspaces { get;}
    /// <summary>
    /// List of the last opened documents
    /// </summary>
    IEnumerable<IDocumentReference> RecentDocuments { get; }
    /// <summary>
    /// Opens a file dialogue for opening a file
    /// </summary>
    ICommand ShowOpenFileDialogCommand { get; }
    /// <summary>
    /// Opens a file dialog for opening a file.
    /// Same as ShowOpenFileDialogCommand.
    /// </summary>
    ICommand OpenFileCommand { get; }
    /// <summary>
    /// Opens a dialog for picking a workspace (folder)
    /// </summary>
    ICommand ShowOpenWorkspaceDialogCommand { get; }
    /// <summary>
    /// Same as SaveAs but for the currently active document
    /// </summary>
    ICommand SaveActiveDocumentAsCommand { get; }
    /// <summary>
    /// Creates or sets a file association. 
    /// </summary>
    /// <param name="extension">The file extension</param>
    /// <param name="name">Name of the binding</param>
    /// <param name="icon">Image uses for a document with the extension</param>
    /// <param name="editor">The document editor configuration to open the file</param>
    /// <returns>The file extension association</returns>
    public IFileExtensionAssociation SetFileAssociation(string extension, string name, ImageSource icon, IEditorConfiguration editor);
    /// <summary>
    /// Registers a new editor.
    /// Document editors are editors that can open certain file types.
    /// </summary>
    /// <param name="id">Id of the document editor, must be unique</param>
    /// <param name="name">A name of the editor shown in drop-down menus for opening files</param>
    /// <param name="document">Document that is associated with this editor</param>
    /// <returns>The editor configuration</returns>
    IEditorConfiguration RegisterEditor(System.Guid id, string name, System.Type document, params object[] arguments);
    /// <summary>
    /// Get an editor from the editor map.
    /// </summary>
    /// <param name="editorId">The editor identifier.</param>
    /// <param name="value">The result value.</param>
    /// <returns>True if the editor was found.</returns>
    bool TryGetEditor(System.Guid editorId, out IEditorConfiguration value);

    /// <summary>
    /// Open a solution explorer workspace by filePath
    /// </summary>
    /// <param name="path">The workspace path</param>
    void OpenWorkspace(string path);
    /// <summary>
    /// Open the last workspace that was opened
    /// </summary>
    void OpenLastWorkspace();
    /// <summary>
    /// Refresh a folder on disk and in the tree
    /// </summary>
    /// <param name="path">The folder path</param>
    void RefreshFolder(string path);
    /// <summary>
    /// Open a file in the working directory by path and optional arguments
    /// </summary>
    /// <param name="path">The file path</param>
    /// <param name="args">File arguments</param>
    /// <returns>The opened file document</returns>
    IFileDocument OpenFile(string path, params object[] args);
    /// <summary>
    /// Open a file in the working directory with a specific extension registered in the extension map.
    /// </summary>
    /// <param name="path">The file path</param>
    /// <param name="extension">The file extension</param>
    /// <param name="args">File arguments</param>
    /// <returns>The opened file document</returns>
    /// <remarks>This is used in situations where the registered file extension needs to be overriden.</remarks>
    IFileDocument OpenFileAsExtension(string path, string extension, params object[] args);
    /// <summary>
    /// Open a file with a file extension in a specific editor.
    /// </summary>
    /// <param name="path">The file path</param>
    /// <param name="editor">The registered editor</param>
    /// <param name="args">File arguments</param>
    /// <returns>The opened file document</returns>
    /// <remarks>This is used in situations where the registered file association needs to be overriden.</remarks>
    IFileDocument OpenFileWith(string path, IEditorConfiguration editor, params object[] args);
    /// <summary>
    /// Get a registered file association for a file extension if one exists.
    /// </summary>
    /// <param name="extension">The file extension</param>
    /// <returns>The file extension association</returns>
    IFileExtensionAssociation GetFileBindingByExtension(string extension);
    /// <summary>
    /// Start the file watcher that monitor file changes in the workspace.
    /// </summary>
    void StartFileWatcher();
    /// <summary>
    /// Stop the file watcher that monitor file changes in the workspace.
    /// </summary>
    void StopFileWatcher();
}
