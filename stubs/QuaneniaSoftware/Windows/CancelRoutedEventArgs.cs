// Stand-in for QuaneniaSoftware.Windows.CancelRoutedEventArgs (routed event data that a handler can cancel).
using System.Windows;

namespace QuaneniaSoftware.Windows
{
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}
