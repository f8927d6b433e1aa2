using System;

namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// A recent workspace or document as stored in the user settings (XML-serialised, so public and
/// settable).
/// </summary>
[Serializable]
public class DocumentReferenceSetting
{
    public string Path { get; set; }
    public bool IsPinned { get; set; }
    public DateTime LastAccess { get; set; }
}
