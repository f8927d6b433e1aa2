/*
 * Code-behind for the offset tool dialog; it only loads its XAML and is registered as a dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataTrack.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for OffsetToolDialog.xaml
    /// </summary>
    internal partial class OffsetToolDialog : UserControl
    {
        public OffsetToolDialog()
        {
            InitializeComponent();
        }
    }
}
