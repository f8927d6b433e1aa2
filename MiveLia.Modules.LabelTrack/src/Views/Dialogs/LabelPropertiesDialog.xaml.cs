/*
 * Code-behind for the label properties dialog view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    internal partial class LabelPropertiesDialog
    {
        public LabelPropertiesDialog()
        {
            InitializeComponent();
        }
    }
}
