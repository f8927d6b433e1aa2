// Stand-in for the suite's tree list box (QuaneniaSoftware.Windows.Controls.Grids): a plain
// ItemsControl with the members the parts call.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Grids
{
    public class TreeListBoxItemEventArgs : EventArgs
    {
        public TreeListBoxItemEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class TreeListBoxItemExpansionEventArgs : TreeListBoxItemEventArgs
    {
        public TreeListBoxItemExpansionEventArgs(object item)
            : base(item)
        {
        }
    }

    /// <summary>
    /// The selected items of a tree.
    /// </summary>
    public interface ISelectedTreeItemCollection : IEnumerable
    {
        int Count { get; }
    }

    /// <summary>
    /// Tells a tree how to treat its items.
    /// </summary>
    public partial class TreeListBoxItemAdapter
    {
        public virtual bool GetIsDraggable(TreeListBox ownerControl, object item) => false;

        public virtual DragDropEffects InitializeDataObject(TreeListBox sourceControl, IDataObject dataObject, IEnumerable<object> items) => DragDropEffects.None;
    }

    /// <summary>
    /// A column of a tree list view.
    /// </summary>
    public class TreeListViewColumn : DependencyObject
    {
        public Thickness CellBorderThickness { get; set; }
        public Thickness CellPadding { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public double MinWidth { get; set; }
        public GridLength Width { get; set; }
    }

    public partial class TreeListBox : ItemsControl
    {
        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(
            nameof(RootItem), typeof(object), typeof(TreeListBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemAdapterProperty = DependencyProperty.Register(
            nameof(ItemAdapter), typeof(TreeListBoxItemAdapter), typeof(TreeListBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(TreeListBox), new PropertyMetadata(null));

        public object RootItem
        {
            get => GetValue(RootItemProperty);
            set => SetValue(RootItemProperty, value);
        }

        public TreeListBoxItemAdapter ItemAdapter
        {
            get => (TreeListBoxItemAdapter)GetValue(ItemAdapterProperty);
            set => SetValue(ItemAdapterProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ObservableCollection<TreeListViewColumn> Columns { get; } = new ObservableCollection<TreeListViewColumn>();

        public event EventHandler<TreeListBoxItemEventArgs> ItemDefaultActionExecuting;

        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemExpanded;

        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemCollapsed;

        public void CollapseAll()
        {
        }
    }
}
