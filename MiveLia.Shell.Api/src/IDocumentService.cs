using System.Collections.ObjectModel;
using System.ComponentModel;
using MiveLia.Shell.Api.Document;

namespace MiveLia.Shell.Api.Services;

/// <summary>
/// The shell's open documents and tool windows. Property changes (such as ActiveDocument) are
/// announced through INotifyPropertyChanged.
/// </summary>
public interface IDocumentService : INotifyPropertyChanged
{
    /// <summary>
    /// Open documents; adding one shows it, removing one closes it.
    /// </summary>
    ObservableCollection<IDocument> Documents { get; }

    ObservableCollection<ITool> Tools { get; }

    IDocument ActiveDocument { get; set; }

    /// <summary>
    /// Text shown in the shell's status bar.
    /// </summary>
    string ShellStatusMessage { get; set; }

    /// <summary>
    /// Returns the tool of type <typeparamref name="T"/>, creating it through the container the
    /// first time.
    /// </summary>
    T GetOrCreateTool<T>() where T : ITool;
}
