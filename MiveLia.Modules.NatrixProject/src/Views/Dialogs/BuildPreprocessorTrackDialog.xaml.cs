/*
 * Code-behind of the build preprocessor track dialog; it only builds the controls declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for BuildPreprocessorTrackDialog.xaml
    /// </summary>
    public partial class BuildPreprocessorTrackDialog : UserControl
    {
        public BuildPreprocessorTrackDialog()
        {
            InitializeComponent();
        }
    }
}
