/*
 * Code-behind for the offset tool dialog view; it only initializes its XAML.
 */
namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    internal partial class OffsetToolDialog
    {
        public OffsetToolDialog()
        {
            InitializeComponent();
        }
    }
}
