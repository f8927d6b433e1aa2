/*
 * Top of the unit usage tree. The root paths stream is bound to a list of item view models, and
 * each item builds its own children, so the whole tree grows from here. It also shows two strings
 * that come straight from their streams through one-way bindings: the selected path's display name
 * and the node name.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;
using System;
using System.Collections.Immutable;

namespace MiveLia.Viper.ViewModels.UnitUsageTree
{
    public class UnitUsageTreeViewModel : ReactiveViewModel
    {
        public UnitUsageTreeViewModel(
            IObservable<IImmutableList<LinkedNodePath>> rootPaths,
            IObservable<string> selectedPathDisplayName,
            IObservable<string> nodeName,
            Func<LinkedNodePath, UnitUsageTreeItemViewModel> createUnitUsageTreeItemViewModel)
        {
            // A root path gets an item from the factory. The comparator pairs an existing item
            // with a path when its Path equals it, the same rule each item uses for its own
            // children.
            RootItems = BindListAsViewModels(
                rootPaths,
                createUnitUsageTreeItemViewModel,
                (vm, p) => vm.Path == p);
            selectedPathDisplayNameBinding = CreateOneWayBinding(
                selectedPathDisplayName,
                nameof(SelectedPathDisplayName));
            nodeNameBinding = CreateOneWayBinding(
                nodeName,
                nameof(NodeName));
        }

        public IReactiveList<UnitUsageTreeItemViewModel> RootItems { get; }
        public string SelectedPathDisplayName => selectedPathDisplayNameBinding.Value;
        public string NodeName => nodeNameBinding.Value;

        private readonly IReactiveOneWayBinding<string> selectedPathDisplayNameBinding;
        private readonly IReactiveOneWayBinding<string> nodeNameBinding;
    }
}
