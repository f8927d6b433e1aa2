// Stand-in for QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditor (a string editor with a button beside it).
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors
{
    /// <summary>
    /// A string editor whose button runs ButtonCommand with the edited property as parameter.
    /// </summary>
    public class ExtendedStringPropertyEditor : PropertyEditor
    {
        public ICommand ButtonCommand { get; set; }
    }
}
