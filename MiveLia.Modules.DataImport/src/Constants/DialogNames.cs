namespace MiveLia.Modules.DataImport.Constants;

/// <summary>
/// Names under which the module's dialogs are registered and opened.
/// </summary>
public static class DialogNames
{
    public const string SelectSourceAndTargetDirectoryDialog = "MiveLia/Modules/DataImport/Dialogs/SelectSourceAndTargetDirectoryDialog";
}
