/*
 * Code-behind for the session list control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Documents
{
    internal partial class SessionList : UserControl
    {
        public SessionList()
        {
            InitializeComponent();
        }
    }
}
