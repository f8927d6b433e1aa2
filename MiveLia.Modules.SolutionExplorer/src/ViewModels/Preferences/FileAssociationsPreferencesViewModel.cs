/*
 * Preference panel for file associations. Its commands open the new-association dialog by its
 * registered name and ask the explorer service to push the associations into the Windows registry.
 * Errors from the registry update are shown and logged, so the panel stays usable.
 */
using MiveLia.Modules.SolutionExplorer.Api;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Input;
using System.Windows.Media;
using Brirotra.Logger;
using MiveLia.Modules.SolutionExplorer.Services;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Image = System.Windows.Controls.Image;

namespace MiveLia.Modules.SolutionExplorer.ViewModels.Preferences
{
    public class FileAssociationsPreferencesViewModel : BindableBase, IPreferencesPanel
    {
        private ISystemDialogService _dialogService;
        private SolutionExplorerService _explorerService;
        public string Title => "File Associations";
        public ImageSource Icon { get; }
        public string Key => "SolutionExplorer:FileAssociations";
        public ICommand AddNewExtensionCommand { get; }
        public ICommand EnforceWindowsFileAssociationsCommand { get; }

        public FileAssociationsPreferencesViewModel(ISystemDialogService dialogService, ISolutionExplorerService explorerService)
        {
            _dialogService = dialogService;
            // The cast needs the concrete service that the module registers as a singleton; any
            // other implementation would throw here, during construction.
            _explorerService = (SolutionExplorerService)explorerService;
            Icon = Images.FromResource("Images/FileAssociation_64x.png");
            AddNewExtensionCommand = new DelegateCommand(AddNewExtension);
            EnforceWindowsFileAssociationsCommand = new DelegateCommand(ExecuteEnforceWindowsFileAssociationsCommand);
        }

        /// <summary>
        /// The message goes to the user and the full exception goes to the log under the
        /// "SolutionExplorer" category.
        /// </summary>
        private void ExecuteEnforceWindowsFileAssociationsCommand()
        {
            try
            {
                _explorerService.DoEnforceWindowRegistryFileAssociationUpdate();
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
                AppLog.Write("SolutionExplorer", ex);
            }
        }

        private void AddNewExtension()
        {
            _dialogService.ShowDialog("MiveLia/Modules/SolutionExplorer/Dialogs/NewFileAssociationDialog");
        }
    }
}
