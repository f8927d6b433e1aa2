/*
 * Dialog view code-behind that moves keyboard focus to the text box once the view has loaded.
 */
using System.Windows;

namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    internal partial class CloneTrackDialog
    {
        public CloneTrackDialog()
        {
            InitializeComponent();
        }

        private void CreateLabelTrackCloneView_OnLoaded(object sender, RoutedEventArgs e)
        {
            textBox.Focus();
        }
    }
}
