/*
 * Code-behind for a WPF UserControl whose constructor only loads the content declared in its XAML
 * file.
 */
using System.Windows.Controls;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportDataDialogLegacy.xaml
    /// </summary>
    public partial class ImportDataDialogLegacy : UserControl
    {
        public ImportDataDialogLegacy()
        {
            InitializeComponent();
        }
    }
}
