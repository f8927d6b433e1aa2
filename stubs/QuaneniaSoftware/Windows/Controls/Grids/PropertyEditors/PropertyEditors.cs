// Stand-in for QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors (the suite's property editors).
using System.Collections.ObjectModel;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors
{
    /// <summary>
    /// A template for the values of matching properties.
    /// </summary>
    public class PropertyEditor : DependencyObject
    {
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        public Type ObjectType { get; set; }
        public DataTemplate ValueTemplate { get; set; }
        public object ValueTemplateKey { get; set; }
    }

    public class PropertyEditorCollection : ObservableCollection<PropertyEditor>
    {
    }

    /// <summary>
    /// A template for a category of properties.
    /// </summary>
    public class CategoryEditor : DependencyObject
    {
        public string CategoryName { get; set; }
        public IList<string> Properties { get; } = new List<string>();
        public DataTemplate EditorTemplate { get; set; }
    }

    public class CategoryEditorCollection : ObservableCollection<CategoryEditor>
    {
    }
}
