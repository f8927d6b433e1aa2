/*
 * Code-behind for the predictions label track dialog view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    public partial class NewPredictionsLabelTrackDialog
    {
        public NewPredictionsLabelTrackDialog()
        {
            InitializeComponent();
        }
    }
}
