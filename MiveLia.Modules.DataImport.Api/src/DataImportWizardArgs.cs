/*
 * Bundles what a data import wizard needs: target database, source and target directories, and
 * project type, each read-only after construction.
 */
namespace MiveLia.Modules.DataImport.Api;

public class DataImportWizardArgs
{
    /// <summary>
    /// Arguments are stored as given, without null checks.
    /// </summary>
    public DataImportWizardArgs(IDatabase database, string sourceDirectory, string targetDirectory, DataImportProjectType projectType)
    {
        Database = database;
        SourceDirectory = sourceDirectory;
        TargetDirectory = targetDirectory;
        ProjectType = projectType;
    }

    public IDatabase Database { get; }
    public string SourceDirectory { get; }
    public string TargetDirectory { get; }
    public DataImportProjectType ProjectType { get; }
}
