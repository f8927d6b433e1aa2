using System.Windows.Controls;

namespace MiveLia.Modules.DataConversion.Views.Dialogs;

/// <summary>
/// Interaction logic for ConvertDataDialog.xaml.
/// </summary>
public partial class ConvertDataDialog : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConvertDataDialog"/> class.
    /// </summary>
    public ConvertDataDialog()
    {
        // The step panels are chosen by style triggers on CurrentStep in the XAML, so no
        // code-behind is needed.
        InitializeComponent();
    }

}
