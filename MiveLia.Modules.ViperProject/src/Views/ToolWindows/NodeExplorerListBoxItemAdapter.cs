/*
 * Supplies how the node explorer tree finds children, expands, selects and drags items, chosen by
 * each item's type.
 */
using QuaneniaSoftware.Windows.Controls.Grids;
using MiveLia.Shell.Api.Services;
using MiveLia.Viper.ViewModels.Tools;
using System.Collections;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.ViperProject.Views.ToolWindows
{
    internal class NodeExplorerListBoxItemAdapter : TreeListBoxItemAdapter
    {
        public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
        {
            // With the legacy preference on, only the units root is shown; otherwise both units
            // and boards appear. Folder-less units and unknown types give empty sequences, not
            // null.
            return item switch
            {
                NodeExplorerToolViewModel vm => (Services.PreferencesService.LegacyDeviceNodeServiceEnabled ? new object[] { vm.UnitsRoot } : new object[] { vm.UnitsRoot, vm.BoardsRoot }),
                NodeExplorerBoardsRootViewModel vm => vm.Boards,
                NodeExplorerUnitsLibraryRootViewModel vm => vm.Children,
                NodeExplorerLibraryUnitViewModel vm => vm.IsFolder ? vm.Children : Enumerable.Empty<object>(),
                NodeExplorerBoardViewModel vm => vm.Devices,
                _ => Enumerable.Empty<object>(),
            };
        }

        public override bool GetIsDraggable(TreeListBox ownerControl, object item)
        {
            // Only devices and non-folder units with a library entry are draggable. For these, a
            // Move drag is started here before returning true.
            if (item is NodeExplorerDeviceViewModel ||
                item is NodeExplorerLibraryUnitViewModel { IsFolder: false, LibraryEntry: not null })
            {
                DragDrop.DoDragDrop(ownerControl, item, DragDropEffects.Move);
                return true;
            }
            return false;
        }

        public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        {
            // The three root and board types always report expanded; other items use the base
            // default.
            return item is NodeExplorerBoardsRootViewModel or NodeExplorerBoardViewModel or NodeExplorerUnitsLibraryRootViewModel || base.IsExpandedDefault;
        }

        public override void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        {
            if (item is ISelectable vm == false)
                return;
            vm.IsSelected = value;
        }

        public override bool GetIsSelected(TreeListBox ownerControl, object item)
        {
            // Items that are not ISelectable keep the base state, and writes to them are ignored.
            if (item is ISelectable vm == false)
                return base.GetIsSelected(ownerControl, item);
            return vm.IsSelected;
        }
    }
}
