// Stand-in for QuaneniaSoftware.Windows.Controls.Grids.PropertyData.ExpandableCollectionConverter (shows a collection property as expandable items in the property grid).
using System.ComponentModel;

namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>
    /// Marks a collection property as expandable; the stand-in converts like any collection.
    /// </summary>
    public class ExpandableCollectionConverter : CollectionConverter
    {
    }
}
