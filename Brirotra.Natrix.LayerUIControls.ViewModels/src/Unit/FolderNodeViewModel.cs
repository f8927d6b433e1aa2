using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;

/// <summary>
/// A folder of the unit browser tree, named after one segment of the units' display paths.
/// </summary>
public class FolderNodeViewModel : BindableBase, ILayerTreeNode
{
    private bool _isSelected;

    public string DisplayName { get; }

    public ObservableCollection<ILayerTreeNode> Children { get; } = new ObservableCollection<ILayerTreeNode>();

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public FolderNodeViewModel(string displayName)
    {
        DisplayName = displayName;
    }

    public void Add(ILayerTreeNode node) => Children.Add(node);

    public void Clear() => Children.Clear();
}
