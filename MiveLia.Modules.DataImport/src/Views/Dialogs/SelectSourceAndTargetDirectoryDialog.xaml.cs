/*
 * Code-behind for the dialog that chooses source and target directories, which does nothing beyond
 * loading its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.DataImport.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectSourceAndTargetDirectoryDialog.xaml
    /// </summary>
    public partial class SelectSourceAndTargetDirectoryDialog : UserControl
    {
        public SelectSourceAndTargetDirectoryDialog()
        {
            InitializeComponent();
        }
    }
}
