namespace MiveLia.Modules.LabelTrack.Views.Dialogs
{
    public partial class OffsetToolDialog
    {
        /// <summary>
        /// Registered as a Prism dialog; OffsetToolDialogViewModel supplies the behavior.
        /// </summary>
        public OffsetToolDialog()
        {
            InitializeComponent();
        }
    }
}
