// Stand-in for QuaneniaSoftware.Windows.Controls.DynamicImage (the suite's themed image): a plain Image.
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls
{
    public partial class DynamicImage : Image
    {
    }
}
