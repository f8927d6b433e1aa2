/*
 * Code-behind of the model properties dialog; it only builds the controls declared in its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ModelPropertiesDialog.xaml
    /// </summary>
    public partial class ModelPropertiesDialog : UserControl
    {
        public ModelPropertiesDialog()
        {
            InitializeComponent();
        }
    }
}
