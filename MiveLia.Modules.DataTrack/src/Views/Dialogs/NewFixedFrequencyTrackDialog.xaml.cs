/*
 * Code-behind for the fixed-frequency track creation dialog; it only loads its XAML, and the
 * module pairs it with its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for NewFixedFrequencyTrackDialog.xaml
    /// </summary>
    internal partial class NewFixedFrequencyTrackDialog : UserControl
    {
        public NewFixedFrequencyTrackDialog()
        {
            InitializeComponent();
        }
    }
}
