/*
 * Code-behind of the model factory dialog; the constructor only builds the controls from its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ModelFactoryDialog.xaml
    /// </summary>
    public partial class ModelFactoryDialog : UserControl
    {
        public ModelFactoryDialog()
        {
            InitializeComponent();
        }
    }
}
