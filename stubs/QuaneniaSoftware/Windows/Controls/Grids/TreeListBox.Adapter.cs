// Stand-in for more members of the suite's tree list box (QuaneniaSoftware.Windows.Controls.Grids):
// the item adapter's questions about children, expansion, selection and default action, and
// InvalidateChildren.
using System.Collections;
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.Grids
{
    public partial class TreeListBoxItemAdapter
    {
        /// <summary>
        /// Whether items start expanded when the adapter does not say otherwise.
        /// </summary>
        public bool IsExpandedDefault { get; set; }

        public virtual IEnumerable GetChildren(TreeListBox ownerControl, object item) => null;

        public virtual bool GetIsExpanded(TreeListBox ownerControl, object item) => false;

        public virtual void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        {
        }

        public virtual bool GetIsSelectable(TreeListBox ownerControl, object item) => true;

        public virtual bool GetIsSelected(TreeListBox ownerControl, object item) => false;

        public virtual void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        {
        }

        public virtual ICommand GetDefaultActionCommand(TreeListBox ownerControl, object item) => null;
    }

    public partial class TreeListBox
    {
        /// <summary>
        /// Asks the item adapter again for the children of the item.
        /// </summary>
        public void InvalidateChildren(object item)
        {
            Items.Refresh();
        }
    }
}
