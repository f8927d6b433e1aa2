/*
 * Adapts the unit usage tree for a TreeListBox. Selection, expansion, default action and children
 * all live on UnitUsageTreeItemViewModel, so the view models hold that state.
 */
using QuaneniaSoftware.Windows.Controls.Grids;
using MiveLia.Viper.ViewModels.UnitUsageTree;
using System.Collections;
using System.ComponentModel;
using System.Windows.Input;

namespace MiveLia.Modules.ViperProject.Views.UnitUsageTree
{
    internal class DefaultTreeListBoxItemAdapter : TreeListBoxItemAdapter
    {
        public SortDescription? SortDescription { get; set; }

        public override bool GetIsSelectable(TreeListBox ownerControl, object item)
        {
            // Only items whose view model sets IsSelectable can be selected; the tree root and
            // other types cannot.
            return item is UnitUsageTreeItemViewModel { IsSelectable: true };
        }

        public override void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        {
            if (item is UnitUsageTreeItemViewModel vm == false)
            {
                return;
            }

            vm.IsSelected = value;
        }

        public override bool GetIsSelected(TreeListBox ownerControl, object item)
        {
            // Objects that are not items read as unselected and collapsed, and writes to them are
            // ignored.
            if (item is UnitUsageTreeItemViewModel vm == false)
            {
                return false;
            }

            return vm.IsSelected;
        }

        public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        {
            if (item is UnitUsageTreeItemViewModel vm == false)
            {
                return;
            }

            vm.IsExpanded = value;
        }

        public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        {
            if (item is UnitUsageTreeItemViewModel vm == false)
            {
                return false;
            }

            return vm.IsExpanded;
        }

        public override ICommand? GetDefaultActionCommand(TreeListBox ownerControl, object item)
        {
            if (item is UnitUsageTreeItemViewModel vm == false)
            {
                return null;
            }

            // The tree's default action, such as activation, runs the item's
            // NavigateToNodeCommand; other objects have none.
            return vm.NavigateToNodeCommand;
        }

        public override IEnumerable? GetChildren(TreeListBox ownerControl, object item)
        {
            // The tree supplies root items and each item supplies its own children. Any other
            // object yields null, not an empty sequence.
            return item switch
            {
                UnitUsageTreeViewModel vm => vm.RootItems,
                UnitUsageTreeItemViewModel vm => vm.Children,
                _ => null,
            };
        }
    }
}
