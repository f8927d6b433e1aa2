using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Views.Dialogs;

/// <summary>
/// Interaction logic for NewFileAssociationDialog.xaml
/// </summary>
partial class NewFileAssociationDialog : UserControl
{
    /// <summary>
    /// View for adding a file association; its logic is in the view model.
    /// </summary>
    public NewFileAssociationDialog()
    {
        InitializeComponent();
    }
}
