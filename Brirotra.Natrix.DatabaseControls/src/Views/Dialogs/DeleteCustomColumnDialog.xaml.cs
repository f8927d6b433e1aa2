/*
 * Code-behind for a WPF UserControl whose constructor only loads the content declared in its XAML
 * file.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DeleteCustomColumnDialog.xaml
    /// </summary>
    public partial class DeleteCustomColumnDialog : UserControl
    {
        public DeleteCustomColumnDialog()
        {
            InitializeComponent();
        }
    }
}
