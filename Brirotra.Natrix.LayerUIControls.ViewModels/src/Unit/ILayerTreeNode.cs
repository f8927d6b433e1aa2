namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;

/// <summary>
/// A node of the unit browser tree: a folder or a unit.
/// </summary>
public interface ILayerTreeNode
{
    string DisplayName { get; }

    bool IsSelected { get; set; }
}
