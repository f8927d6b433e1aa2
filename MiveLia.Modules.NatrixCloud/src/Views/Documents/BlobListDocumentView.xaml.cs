/*
 * Code-behind that only loads the blob list document's XAML layout.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Documents;

internal partial class BlobListDocumentView : UserControl
{
    public BlobListDocumentView()
    {
        InitializeComponent();
    }
}
