using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MiveLia.Shell.Api.Document;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Represents an open file that can be saved to disk.
/// </summary>
public interface IFileDocument : ISaveableDocument, INotifyPropertyChanged, IDisposable
{
    string FileName { get; set; }
    /// <summary>
    /// Extra args are forwarded to the editor, for example from OpenFile's params.
    /// </summary>
    void LoadFile(string filePath, params object[] args);
    Task SaveAsync();
    /// <summary>
    /// Update the document with new arguments. 
    /// If the document supports it, it will update the arguments used for execution
    /// and show the updated arguments in the UI
    /// </summary>
    /// <param name="args">New arguments.</param>
    void UpdateArgs(params object[] args);
}
