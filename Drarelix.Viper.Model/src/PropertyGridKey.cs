using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace Drarelix.Viper.Model;

/// <summary>
/// Names what the property grid shows: a node of a document, a library unit, a board or device of
/// the node explorer, or an image collection document.
/// </summary>
public abstract record PropertyGridKey
{
    private PropertyGridKey() { }

    public sealed record Node(DocumentId DocumentId, NodeId NodeId, NodeType NodeType) : PropertyGridKey;

    public sealed record LibraryUnit(ProjectId ProjectId, UnitId UnitId) : PropertyGridKey;

    public sealed record BuiltInLibraryUnit(UnitId UnitId) : PropertyGridKey;

    public sealed record NodeExplorerBoard(BoardId BoardId) : PropertyGridKey;

    public sealed record NodeExplorerDevice(BoardId BoardId, DeviceId DeviceId) : PropertyGridKey;

    public sealed record ImageCollection(DocumentId DocumentId) : PropertyGridKey;
}
