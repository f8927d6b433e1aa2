using System.ComponentModel;
using System.Windows.Media;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Binding for a file extension.
/// This link between file extensions and document types is needed to organize different types of files on the filesystem so the proper editor can be opened for files.
/// </summary>
public interface IFileExtensionAssociation : INotifyPropertyChanged
{
    /// <summary>
    /// The file extension. e.g ".imaginaf"
    /// </summary>
    string Extension { get; set; }
    /// <summary>
    /// Icon uses to represent files with that extension /// </summary>
    ImageSource Icon { get; }
    /// <summary>
    /// Friendly name of the binding
    /// </summary>
    string Name { get; set; }
    /// <summary>
    /// If true it opens in a new docking window
    /// </summary>
    bool WindowAssociation { get; set; }
    /// <summary>
    /// Link an extension with an editor. 
    /// Editors should represent different types of documents and what tooling is available to process them
    /// </summary>
    IEditorConfiguration Editor { get; set; }

}
