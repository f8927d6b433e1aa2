using System;
using System.Collections.Generic;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Configuration of an editor that can open documents
/// </summary>
public interface IEditorConfiguration
{
    /// <summary>
    /// The unique identifier of the editor.
    /// </summary>
    Guid Id { get; }
    /// <summary>
    /// The name of the editor
    /// </summary>
    string Name { get; set; }
    /// <summary>
    /// Arguments passed on when the editor opens a document.
    /// </summary>
    IList<object> Arguments { get; }
    /// <summary>
    /// The document type associated with the editor.
    /// </summary>
    
    Type DocumentType { get; }
}
