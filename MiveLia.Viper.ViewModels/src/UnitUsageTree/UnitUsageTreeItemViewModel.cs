/*
 * One node of a unit usage tree, identified by a LinkedNodePath and fed by a stream of
 * ContextTreeItem snapshots. Children are built recursively: each child path in the snapshot is
 * turned into another item through the same factory, so the tree follows the paths the stream
 * reports. Selection and navigation are not performed here. They are sent as SetSelectedPath and
 * NavigateToNodePath messages through dispatch.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels.UnitUsageTree
{
    public class UnitUsageTreeItemViewModel : ReactiveViewModel
    {
        public UnitUsageTreeItemViewModel(
            LinkedNodePath path,
            IObservable<ContextTreeItem> item,
            IObservable<bool> isSelected,
            Func<LinkedNodePath, UnitUsageTreeItemViewModel> createUnitUsageTreeItemViewModel,
            Action<Message> dispatch)
        {
            Path = path;
            // The icon depends only on whether the item has any child paths. An item with children
            // gets the compound-node image and a leaf gets the other one. The icon is re-evaluated
            // on every snapshot.
            iconBinding = CreateOneWayBinding(
                item.Select(i => i.ChildItemPaths.Any() ? "Images/CompoundNode_64x.png" : "Images/ButtonClick.png"),
                nameof(Icon));
            unitNameBinding = CreateOneWayBinding(
                item.Select(i => i.UnitName),
                nameof(UnitName));
            nodeNameBinding = CreateOneWayBinding(
                item.Select(i => i.NodeName),
                nameof(NodeName));
            hasValidationErrorsBinding = CreateOneWayBinding(
                item.Select(i => i.HasErrors),
                nameof(HasValidationErrors));
            // Only selecting is reported. Writing true dispatches SetSelectedPath with this item's
            // path, while writing false dispatches nothing, so the selected state otherwise comes
            // from the isSelected stream.
            isSelectedBinding = CreateTwoWayBinding(
                isSelected,
                v => { if (v) dispatch(new Message.SetSelectedPath(path)); },
                nameof(IsSelected));
            // IsExpanded starts true and is a plain property, not bound to any stream, so
            // expansion changes made by the view live only in this instance.
            IsExpanded = true;
            Children = BindListAsViewModels(
                item.Select(i => i.ChildItemPaths),
                createUnitUsageTreeItemViewModel,
                (vm, p) => vm.Path == p);
            // Navigation is enabled only for a leaf whose path has a parent. A root item with no
            // children, whose Parent has no value, cannot navigate. An item with child paths
            // cannot navigate either, whatever its depth.
            NavigateToNodeCommand = BindCommand(
                () => dispatch(new Message.NavigateToNodePath(path)),
                item.Select(i => path.Parent.HasValue && !i.ChildItemPaths.Any()));
        }

        public LinkedNodePath Path { get; }
        public string Icon => iconBinding.Value;
        public string UnitName => unitNameBinding.Value;
        public string NodeName => nodeNameBinding.Value;
        public bool HasValidationErrors => hasValidationErrorsBinding.Value;

        public bool IsSelected
        {
            get => isSelectedBinding.Value;
            set => isSelectedBinding.Value = value;
        }

        /// <summary>
        /// IsSelectable reads Children at call time and is true only for leaves. This matches the
        /// navigation condition except for the root-parent check.
        /// </summary>
        public bool IsSelectable => Children.IsEmpty;

        public bool IsExpanded { get; set; }

        public IReactiveList<UnitUsageTreeItemViewModel> Children { get; }

        public ICommand NavigateToNodeCommand { get; }

        private readonly IReactiveOneWayBinding<string> iconBinding;
        private readonly IReactiveOneWayBinding<string> unitNameBinding;
        private readonly IReactiveOneWayBinding<string> nodeNameBinding;
        private readonly IReactiveOneWayBinding<bool> hasValidationErrorsBinding;
        private readonly IReactiveTwoWayBinding<bool> isSelectedBinding;
    }
}
