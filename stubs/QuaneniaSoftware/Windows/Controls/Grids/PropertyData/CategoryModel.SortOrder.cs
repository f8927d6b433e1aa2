// Stand-in for CategoryModel.SortOrder of QuaneniaSoftware.Windows.Controls.Grids.PropertyData (the
// order in which the grid shows its categories).
namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyData
{
    public partial class CategoryModel
    {
        public int SortOrder { get; set; }
    }
}
