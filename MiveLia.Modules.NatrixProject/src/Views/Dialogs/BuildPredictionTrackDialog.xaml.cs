/*
 * Code-behind for a dialog user control; its constructor only loads the layout defined in the
 * paired XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for BuildPredictionTrackDialog.xaml
    /// </summary>
    public partial class BuildPredictionTrackDialog : UserControl
    {
        public BuildPredictionTrackDialog()
        {
            // This must run before any named element from the XAML is used.
            InitializeComponent();
        }
    }
}
