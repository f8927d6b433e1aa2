/*
 * WPF user control whose code only builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportModelDialog.xaml
    /// </summary>
    public partial class ImportModelDialog : UserControl
    {
        public ImportModelDialog()
        {
            // Without this call the XAML-declared content is never created.
            InitializeComponent();
        }
    }
}
