// Stand-in for QuaneniaSoftware.Windows.Controls.ResizableContentControl (a content control with resize handles).
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls
{
    /// <summary>
    /// Shows its content; the stand-in offers no resize handles.
    /// </summary>
    public class ResizableContentControl : ContentControl
    {
    }
}
