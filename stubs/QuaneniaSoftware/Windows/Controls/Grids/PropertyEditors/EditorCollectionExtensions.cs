// Stand-in for members of the suite's editor collections that the shell's modules call.
namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors
{
    public static class EditorCollectionExtensions
    {
        public static void AddRange(this PropertyEditorCollection collection, IEnumerable<PropertyEditor> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static void AddRange(this CategoryEditorCollection collection, IEnumerable<CategoryEditor> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
