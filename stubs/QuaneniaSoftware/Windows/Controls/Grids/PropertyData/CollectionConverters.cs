// Stand-in for the collection parts of QuaneniaSoftware.Windows.Controls.Grids.PropertyData (marker
// interfaces the property grid looks for on collection converters and item descriptors).
using System.ComponentModel;

namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>
    /// Marks a type converter whose properties are the items of a collection.
    /// </summary>
    public interface ICollectionTypeConverter
    {
    }

    /// <summary>
    /// A property descriptor of one item of a collection, which the grid may offer to remove.
    /// </summary>
    public interface ICollectionItemPropertyDescriptor
    {
        bool CanRemove { get; }
        bool Remove();
    }

    /// <summary>
    /// Shows a collection as an expandable list of its items.
    /// </summary>
    public class CollectionObjectTypeConverter : TypeConverter, ICollectionTypeConverter
    {
    }
}
