using System.Windows;
using System.Windows.Controls;
using MiveLia.Modules.TemplateBrowser.Services;
using MiveLia.Modules.TemplateBrowser.ViewModels.Dialogs;

namespace MiveLia.Modules.TemplateBrowser.Views.Dialogs
{
    /// <summary>
    /// View of <see cref="NewProjectDialogViewModel"/>.
    /// </summary>
    internal partial class NewProjectDialog : UserControl
    {
        public NewProjectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A tree view's selection cannot be bound, so the picked folder is handed on here.
        /// </summary>
        private void OnSelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is NewProjectDialogViewModel viewModel && e.NewValue is ProjectFolderNode folder)
            {
                viewModel.SelectedFolder = folder;
            }
        }
    }
}
