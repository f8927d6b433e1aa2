/*
 * Code-behind for the explorer tree. It rebuilds the root item whenever the service reports a new
 * root shell object. Its handlers open files on the default action and tell models when items are
 * expanded. Each expanded item's watching is started on expand and stopped on collapse.
 */
using System.ComponentModel;
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Grids;
using QuaneniaSoftware.Windows.Controls.Shell;
using MiveLia.Modules.SolutionExplorer.Api;
using static MiveLia.Modules.SolutionExplorer.Api.Services;
using MiveLia.Modules.SolutionExplorer.ViewModels.ToolWindows;

namespace MiveLia.Modules.SolutionExplorer.Views.ToolWindows;

partial class SolutionExplorerToolItemView
{
    public SolutionExplorerToolItemView()
    {
        InitializeComponent();
        // The tree's root is a view model of the workspace folder, made again when the workspace changes.
        ((INotifyPropertyChanged)SolutionExplorerService).PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(ISolutionExplorerService.RootShellObject))
                ShowRootShellObject();
        };
        ShowRootShellObject();
    }

    private void ShowRootShellObject()
    {
        // A new view model is made on each call, so a workspace change replaces the whole tree,
        // including its expansion state.
        _shellTreeListBox.RootItem = new ShellObjectViewModel(SolutionExplorerService.RootShellObject);
    }

    /// <summary>
    /// Files that are neither folders nor virtual are opened through the service unless the model's
    /// override reports that it handled the open; in that case the method returns early and also
    /// skips the IDefaultAction call below. Folders and virtual items reach only that
    /// IDefaultAction call.
    /// </summary>
    private void TreeListBox_OnItemDefaultActionExecuting(object sender, TreeListBoxItemEventArgs e)
    {
        var item = (ShellObjectViewModel)e.Item;
        if (!item.IsFolder && !item.IsVirtual)
        {
            if (item.Model is IFileOpenActionOverride openOverride && openOverride.OverrideOnFileOpen())
            {
                return;
            }

            SolutionExplorerService.OpenFile(item.FileSystemPath, item.Model);
        }

        if (item.Model is IDefaultAction action)
        {
            action.OnDefaultAction();
        }
    }

    private void CollapseAllClicked(object sender, RoutedEventArgs e)
    {
        _shellTreeListBox.CollapseAll();
    }
    /// <summary>
    /// The model expands first so it can supply its children, then watching begins; the collapse
    /// handler stops it again.
    /// </summary>
    private void OnTreeItemExpanded(object sender, TreeListBoxItemExpansionEventArgs e)
    {
        var shellObjectViewModel = (ShellObjectViewModel)e.Item;
        if (shellObjectViewModel.Model is IExpandable expandable)
        {
            expandable.Expand();
        }

        shellObjectViewModel.StartWatching();
    }

    private void OnTreeItemCollapsed(object sender, TreeListBoxItemExpansionEventArgs e)
    {
        ((ShellObjectViewModel)e.Item).StopWatching();
    }
}
