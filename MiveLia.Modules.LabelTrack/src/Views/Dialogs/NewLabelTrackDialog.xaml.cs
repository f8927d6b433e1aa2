/*
 * Code-behind for the new label track dialog view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    internal partial class NewLabelTrackDialog
    {
        public NewLabelTrackDialog()
        {
            InitializeComponent();
        }
    }
}
