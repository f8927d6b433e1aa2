/*
 * Code-behind for the start-time track creation dialog; it only loads its XAML, and the module
 * pairs it with its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for NewTimestampBeginTrackDialog.xaml
    /// </summary>
    internal partial class NewTimestampBeginTrackDialog : UserControl
    {
        public NewTimestampBeginTrackDialog()
        {
            InitializeComponent();
        }
    }
}
