/*
 * View model of the solution explorer tool window, docked at the top by default. It keeps the
 * selected tree item and, whenever the selection changes, tells a model that implements
 * ISelectable. The sync command looks for the active file document in the tree and selects it, but
 * only when that file lies under the workspace directory. The two delete commands send the models
 * of the selected shell items to the explorer's item adapter, either deleting them for good or
 * moving them to the recycle bin.
 */
using System.Linq;
using MiveLia.Modules.SolutionExplorer.Api;
using static MiveLia.Modules.SolutionExplorer.Api.Services;
using MiveLia.Modules.SolutionExplorer.Services;
using MiveLia.Modules.SolutionExplorer.Utils;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using Brirotra;
using MiveLia.Wpf.Utils;
using Microsoft.VisualBasic.FileIO;
using Prism.Commands;
using System.Windows.Input;
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls.Grids;
using QuaneniaSoftware.Windows.Controls.Shell;
using Prism.Mvvm;

namespace MiveLia.Modules.SolutionExplorer.ViewModels.ToolWindows;

public class SolutionExplorerToolViewModel : ToolBase
{
    private readonly IDocumentService _documentService;
    private readonly ISolutionExplorerService _solutionExplorerService;
    private object _selectedItem;
    private bool _previewSelectedItem;
    private string _selectedShellObjectEditingName = null;


    public SolutionExplorerToolViewModel(IDocumentService documentService, ISolutionExplorerService solutionExplorerService)
    {
        _documentService = documentService;
        _solutionExplorerService = solutionExplorerService;
        DefaultDockSide = ToolDockSide.Top;
        Icon = Images.FromResource("IconsVS/Application.png", "MiveLia.Wpf");
        Title = "Solution Explorer";
        SyncWithActiveDocumentCommand = new DelegateCommand<object>(SyncWithActiveDocument);
        // Both delete commands are enabled only when at least one tree item is selected.
        DeleteSelectedDocumentsPermanentlyCommand = new DelegateCommand<ISelectedTreeItemCollection>(OnShellObjectsDeletedPermanently, CanExecuteDelete);
        MoveSelectedDocumentsToRecycleBinCommand = new DelegateCommand<ISelectedTreeItemCollection>(OnShellObjectsMoveToRecycleBin, CanExecuteDelete);
    }

    public object SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value, SelectedItemChanged);
    }

    public bool PreviewSelectedItem
    {
        get => _previewSelectedItem;
        set => SetProperty(ref _previewSelectedItem, value);
    }

    public ICommand SyncWithActiveDocumentCommand { get; set; }
    public ICommand DeleteSelectedDocumentsPermanentlyCommand { get; set; }
    public ICommand MoveSelectedDocumentsToRecycleBinCommand { get; set; }

    public string SelectedShellObjectEditingName
    {
        get => _selectedShellObjectEditingName;
        set => SetProperty(ref _selectedShellObjectEditingName, value);
    }

    private void SyncWithActiveDocument(object rootItem)
    {
        // Sync does nothing for a document without a file name, for a file outside the workspace,
        // or for a root that is not a ShellObjectViewModel; otherwise it does a depth-first search
        // from the root.
        if (_documentService.ActiveDocument is IFileDocument document && document.FileName != null)
        {
            if(new FileSystemPath(document.FileName).IsChildOf(new FileSystemPath(_solutionExplorerService.WorkspaceDirectory)))
            {
                if (rootItem is ShellObjectViewModel shellRoot)
                {
                    FindAndSelectItem(shellRoot, document.FileName);
                }
            }
        }
    }

    private bool CanExecuteDelete(ISelectedTreeItemCollection collection)
    {
        return collection.Count > 0;
    }

    /// <summary>
    /// Items in the selection that are not ShellObjectViewModel are skipped; if the adapter is not
    /// a CustomShellObjectItemAdapter, the null-conditional call does nothing.
    /// </summary>
    private void OnShellObjectsDeletedPermanently(ISelectedTreeItemCollection collection)
    {
        (_solutionExplorerService.ItemAdapter as CustomShellObjectItemAdapter)
            ?.DeleteShellObjects(collection.OfType<ShellObjectViewModel>().Select(s => s.Model).ToArray(),
                RecycleOption.DeletePermanently);
    }

    private void OnShellObjectsMoveToRecycleBin(ISelectedTreeItemCollection collection)
    {
        (_solutionExplorerService.ItemAdapter as CustomShellObjectItemAdapter)
            ?.DeleteShellObjects(collection.OfType<ShellObjectViewModel>().Select(s => s.Model).ToArray(),
                RecycleOption.SendToRecycleBin);
    }

    private bool FindAndSelectItem(ShellObjectViewModel item, string editingName)
    {
        // A match is either the same string or an equal FileSystemPath, which lets two differently
        // written strings for the same path still match; a null EditingName matches only a null
        // target.
        if (item.EditingName == editingName || (item.EditingName != null && new FileSystemPath(item.EditingName) == new FileSystemPath(editingName)))
        {
            SelectedItem = item;
            return true;
        }

        // The search is pre-order and stops at the first match, so when several items match, the
        // one met first in the tree is selected.
        foreach (ShellObjectViewModel child in item.Children)
        {
            if (FindAndSelectItem(child, editingName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs after the new value is stored, and only when the selection is a ShellObjectViewModel
    /// whose model implements ISelectable.
    /// </summary>
    private void SelectedItemChanged()
    {          
        if(SelectedItem is ShellObjectViewModel ITEM)
        {
            if (ITEM.Model is ISelectable s)
            {
                s.OnSelected();
            }
        }
    }
}
