/*
 * Code-behind for a document view user control that only loads its layout from the paired XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixProject.Views.Documents
{
    /// <summary>
    /// Interaction logic for ProjectDocumentView.xaml
    /// </summary>
    public partial class ProjectDocumentView : UserControl
    {
        public ProjectDocumentView()
        {
            // This builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
