using System;
using System.Collections.Generic;
using MiveLia.Modules.SolutionExplorer.Api;

namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// A registered editor: the document type it opens and the arguments passed to it.
/// </summary>
internal class EditorConfiguration : IEditorConfiguration
{
    public Guid Id { get; }
    public string Name { get; set; }
    public IList<object> Arguments { get; }
    public Type DocumentType { get; }

    public EditorConfiguration(Guid id, string name, Type documentType, params object[] arguments)
    {
        Id = id;
        Name = name;
        DocumentType = documentType;
        Arguments = new List<object>(arguments ?? Array.Empty<object>());
    }

    public override string ToString() => Name;
}
