namespace MiveLia.Modules.DataImport.ViewModels;

/// <summary>
/// The data import wizard document (opened on a project file with a DataImportWizardArgs).
/// </summary>
public interface IDataImportWizardDocumentViewModel
{
}
