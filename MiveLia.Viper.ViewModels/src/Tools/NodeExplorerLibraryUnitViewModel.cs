/*
 * One node of the built-in library tree, either a folder or an entry, with child nodes and a
 * selection flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Subjects;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using NodeTemplate = Drarelix.Viper.Model.NodeTemplate;

namespace MiveLia.Viper.ViewModels.Tools;

public class NodeExplorerLibraryUnitViewModel : ISelectable
{
    public NodeExplorerLibraryUnitViewModel(
        string name,
        bool isFolder,
        NodeLibraryEntry? entry,
        Action<Message>? dispatch = null)
    {
        _isSelected = new BehaviorSubject<bool>(false);
        // Only entries whose template is a NodeTemplate.Unit get an id; folders, which have a null
        // entry, and other templates get null. The id is fixed here, so later changes to
        // LibraryEntry do not change what selection dispatches.
        _unitId = (entry?.NodeTemplate as NodeTemplate.Unit)?.UnitId;

        Name = name;
        IsFolder = isFolder;
        LibraryEntry = entry;
        Children = [];

        _isSelected.Subscribe(_ =>
        {
            // Selecting dispatches only when a dispatch action was given, the value is true and a
            // unit id exists.
            if (dispatch != null && _isSelected.Value && _unitId.HasValue)
            {
                var unitId = _unitId.Value;
                dispatch(new Message.SelectBuiltInLibraryUnit(unitId));
            }
        });
    }

    private readonly BehaviorSubject<bool> _isSelected;
    private readonly UnitId? _unitId;

    public ObservableCollection<NodeExplorerLibraryUnitViewModel> Children { get; }

    public NodeLibraryEntry? LibraryEntry { get; set; }

    public bool IsFolder { get; }

    public string Name { get; }

    public bool IsSelected
    {
        get => _isSelected.Value;
        set => _isSelected.OnNext(value);
    }
}
