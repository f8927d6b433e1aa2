using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Base of documents that show one file: the explorer opens them through <see cref="LoadFile"/>.
/// </summary>
public abstract class FileDocumentViewModel : DocumentBase
{
    /// <summary>
    /// Loads the file; extra arguments come from the editor configuration and the caller.
    /// </summary>
    public abstract void LoadFile(string filePath, params object[] args);

    /// <summary>
    /// Points the document at a (new) file; the tab tooltip shows the full path.
    /// </summary>
    protected void SetFilePath(string filePath)
    {
        FileName = Path.GetFullPath(filePath);
        Description = FileName;
    }

    /// <summary>
    /// Runs the save actions selected for saving, when the document offers any.
    /// </summary>
    public virtual Task SaveAsync()
    {
        return this is ISaveableDocument document
            ? Task.WhenAll(document.GetSaveActions().Where(x => x.SelectedForSave).Select(x => x.SaveAsync()))
            : Task.CompletedTask;
    }
}
