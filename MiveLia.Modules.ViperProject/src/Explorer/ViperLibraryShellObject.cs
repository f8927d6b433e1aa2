/*
 * Shows a node library as a virtual folder named "Library" in the shell tree, sorted with order
 * -1. Each library entry becomes an entry shell object placed under folders built from its
 * slash-separated path, and opening or selecting it runs the view model's open or select command
 * when that command can execute. The children are rebuilt from scratch whenever the view model's
 * NodeLibrary changes or this object's FileSystemPath changes; a path change also replaces the
 * view model with a new one from the factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.Shell;
using Brirotra;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Shell;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Explorer;

public class ViperLibraryShellObject : VirtualDirectoryShellObject, IViewModelShellObject
{
    /// <summary>
    /// Called at construction and again on each FileSystemPath change; each view model it returns
    /// is owned by this object and released through DisposeViewModel.
    /// </summary>
    private readonly Func<ViperLibraryShellViewModel> _createViewModel;

    public ViperLibraryShellObject(IShellService shellService, Func<ViperLibraryShellViewModel> createViewModel) : base(shellService, "Library")
    {
        _createViewModel = createViewModel;
        // ViewModel must be assigned before UpdateChildren, which reads its NodeLibrary.
        ViewModel = CreateViewModel();
        PropertyChanged += OnPropertyChanged;
        SmallIcon = Images.FromResource("IconsExtra/Folder_16x.png", "MiveLia.Wpf");
        SortOrder = -1;
        // The first build raises no change events; later rebuilds announce removed and added
        // children.
        UpdateChildren(false);
    }

    public ViperLibraryShellViewModel ViewModel { get; private set; }

    private void OnLibraryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.NodeLibrary)) UpdateChildren(true);
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The old view model is detached and disposed before the new one is created, so it can no
        // longer trigger rebuilds against this object.
        if (e.PropertyName == nameof(FileSystemPath))
        {
            DisposeViewModel();
            ViewModel = CreateViewModel();
            UpdateChildren(true);
        }
    }

    private void UpdateChildren(bool raiseEvents)
    {
        // Iterates over a copied list because Children is modified inside the loop.
        foreach (var child in Children.ToList())
        {
            Children.Remove(child);
            if (raiseEvents) RaiseChangedEvent(new ShellObjectChangedEventArgs(ShellObjectChangeKind.Destroyed, child));
        }

        // A null library leaves the folder empty; on a rebuild the Reloaded event is still raised.
        var nodeLibrary = ViewModel.NodeLibrary;
        if (nodeLibrary != null)
            foreach (var entry in nodeLibrary.Entries.Values)
            {
                var group = CreatePath(entry.Path);

                // Both handlers read ViewModel when invoked, not when built, so after a path
                // change they use the replacement view model.
                void OpenNodeOrCompoundUnitHandler(UnitId unitId)
                {
                    if (ViewModel.OpenUnitCommand.CanExecute(unitId)) ViewModel.OpenUnitCommand.Execute(unitId);
                }

                void SelectNodeOrCompoundUnitHandler(UnitId unitId)
                {
                    if (ViewModel.SelectUnitCommand.CanExecute(unitId)) ViewModel.SelectUnitCommand.Execute(unitId);
                }

                group.Children.Add(new ViperLibraryEntryShellOject(ShellService, entry, OpenNodeOrCompoundUnitHandler,
                    SelectNodeOrCompoundUnitHandler));
            }

        // Created events are raised only for top-level children; nested folders and entries added
        // in the same pass are covered by the closing Reloaded event, which has no child.
        if (raiseEvents)
        {
            foreach (var child in Children)
                RaiseChangedEvent(new ShellObjectChangedEventArgs(ShellObjectChangeKind.Created, child));

            RaiseChangedEvent(new ShellObjectChangedEventArgs(ShellObjectChangeKind.Reloaded, null));
        }
    }

    private ViperLibraryShellViewModel CreateViewModel()
    {
        var viewModel = _createViewModel();
        viewModel.OpenUnitCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.SelectUnitCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.PropertyChanged += OnLibraryPropertyChanged;
        return viewModel;
    }

    /// <summary>
    /// Removes the three handlers added in CreateViewModel, then disposes the view model.
    /// </summary>
    public void DisposeViewModel()
    {
        ViewModel.OpenUnitCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.SelectUnitCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.PropertyChanged -= OnLibraryPropertyChanged;
        ViewModel.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) DisposeViewModel();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Example: "/Math/Vectors/" is trimmed to "Math/Vectors", queued as Math then Vectors, and the
    /// Vectors folder under Math is found or created and returned. An empty path or "/" leaves the
    /// queue empty and returns this, so the entry sits at the root; "a//b" is split to a and b.
    /// </summary>
    private VirtualShellObject CreatePath(string path)
    {
        path = path.Trim('/');
        var queue = new Queue<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        VirtualShellObject cobject = this;
        while (queue.Count > 0)
        {
            var categoryName = queue.Dequeue();
            // Only folder nodes are matched, so entries are never used as folders; new folders are
            // only added when none matches, so this code never creates a duplicate.
            var category = cobject.Children.OfType<VirtualDirectoryShellObject>().FirstOrDefault(x => x.Name == categoryName);
            if (category == null)
            {
                var newCategory = new VirtualDirectoryShellObject(ShellService, categoryName);
                cobject.Children.Add(newCategory);
                cobject = newCategory;
            }
            else
            {
                cobject = category;
            }
        }

        return cobject;
    }

    private static void OnCanExecuteChanged(object? sender, EventArgs e)
    {
    }
}
