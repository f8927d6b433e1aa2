/*
 * Builds the built-in units library tree for the node explorer from a NodeLibrary observable. Each
 * time the bound library changes, the whole tree is cleared and rebuilt. Entries are sorted by
 * path and name, CreatePath finds or adds the folder chain for each path, and a leaf node is added
 * under it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Tools;

public class NodeExplorerUnitsLibraryRootViewModel : NodeExplorerRootViewModel
{
    public NodeExplorerUnitsLibraryRootViewModel(
        IObservable<NodeLibrary> nodeLibrary,
        Action<Message> dispatch)
    {
        _dispatch = dispatch;

        NodeLibrary = CreateOneWayBinding(nodeLibrary, nameof(NodeLibrary));

        PropertyChanged += NodeExplorerUnitsLibraryRootViewModel_PropertyChanged;

        Children = [];

        // The handler is attached after the binding is created, so a library that is already
        // present is read here directly. Children must exist before UpdateChildren runs.
        if (NodeLibrary.Value != null)
        {
            UpdateChildren();
        }
    }

    private readonly Action<Message> _dispatch;

    public ObservableCollection<NodeExplorerLibraryUnitViewModel> Children { get; set; }

    public IReactiveOneWayBinding<NodeLibrary> NodeLibrary { get; }

    private void NodeExplorerUnitsLibraryRootViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(NodeLibrary))
        {
            return;
        }

        UpdateChildren();
    }

    private void UpdateChildren()
    {
        Children.Clear();
        // Sorting on Path + '/' + Name keeps siblings in name order, e.g. "Math/Add" before
        // "Math/Sub". Leaves get _dispatch, but folders made in CreatePath get none, so selecting
        // a folder sends nothing.
        foreach (var entry in NodeLibrary.Value.Entries.Values.OrderBy(x => x.Path + '/' + x.Name))
        {
            var folder = CreatePath(entry.Path);
            folder.Add(new NodeExplorerLibraryUnitViewModel(entry.Name, false, entry, _dispatch));
        }
    }

    private ObservableCollection<NodeExplorerLibraryUnitViewModel> CreatePath(string path)
    {
        // "/Math/Trig/" becomes "Math/Trig" and yields the chain Math, Trig. An empty path leaves
        // the queue empty, so the entry goes straight into Children.
        path = path.Trim('/');
        var queue = new Queue<string>(path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        var folder = Children;

        while (queue.Count > 0)
        {
            var categoryName = queue.Dequeue();
            // Only folders are matched, so a unit with the same name at one level is never reused
            // as a folder.
            var existingCategory = folder.SingleOrDefault(x => x.IsFolder && x.Name == categoryName);
            if (existingCategory == null)
            {
                var category = new NodeExplorerLibraryUnitViewModel(categoryName, true, null);
                folder.Add(category);
                folder = category.Children;
            }
            else
            {
                folder = existingCategory.Children;
            }
        }

        return folder;
    }
}
