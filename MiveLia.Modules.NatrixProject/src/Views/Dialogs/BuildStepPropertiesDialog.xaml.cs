/*
 * Code-behind of the build step properties dialog, doing nothing beyond building its XAML-declared
 * controls.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for BuildStepPropertiesDialog.xaml
    /// </summary>
    public partial class BuildStepPropertiesDialog : UserControl
    {
        public BuildStepPropertiesDialog()
        {
            InitializeComponent();
        }
    }
}
