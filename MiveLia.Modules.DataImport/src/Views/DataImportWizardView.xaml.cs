/*
 * Code-behind for the import wizard's host view, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.DataImport.Views
{
    /// <summary>
    /// Interaction logic for DataImportWizardView.xaml
    /// </summary>
    public partial class DataImportWizardView : UserControl
    {
        public DataImportWizardView()
        {
            InitializeComponent();
        }
    }
}
