using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EdgeReportDialog.xaml
    /// </summary>
    internal partial class EdgeReportDialog : UserControl
    {
        /// <summary>
        /// Instantiates an instance of a <see cref="EdgeReportDialog"/> class. 
        /// </summary>
        public EdgeReportDialog()
        {
            // The view model is paired with this view by the dialog registration in
            // NatrixEdgeModule.
            InitializeComponent();
        }
    }
}
