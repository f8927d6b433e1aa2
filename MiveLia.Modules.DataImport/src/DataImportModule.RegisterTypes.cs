using MiveLia.Modules.DataImport.Constants;
using MiveLia.Modules.DataImport.ViewModels;
using MiveLia.Modules.DataImport.ViewModels.Dialogs;
using MiveLia.Modules.DataImport.Views.Dialogs;
using Prism.Ioc;

namespace MiveLia.Modules.DataImport
{
    public partial class DataImportModule
    {
        /// <summary>
        /// Registers the wizard document and the dialog that picks the source and target folders.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IDataImportWizardDocumentViewModel, DataImportWizardDocumentViewModel>();
            containerRegistry.RegisterDialog<SelectSourceAndTargetDirectoryDialog, SelectSourceAndTargetDirectoryViewModel>(DialogNames.SelectSourceAndTargetDirectoryDialog);
        }
    }
}
