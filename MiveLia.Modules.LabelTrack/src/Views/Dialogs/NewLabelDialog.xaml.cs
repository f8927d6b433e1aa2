/*
 * Code-behind for the new label dialog view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    internal partial class NewLabelDialog
    {
        public NewLabelDialog()
        {
            InitializeComponent();
        }
    }
}
