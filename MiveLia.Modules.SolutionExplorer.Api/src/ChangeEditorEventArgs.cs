/*
 * Carries a file's path, its open document and the editor configuration for an editor change; a
 * handler can set Cancel to true.
 */
using System;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class ChangeEditorEventArgs : EventArgs
{
    public string Path { get; }
    public IFileDocument Document { get; }
    public IEditorConfiguration Editor { get; }
    public bool Cancel { get; set; }

    public ChangeEditorEventArgs(string path, IFileDocument document, IEditorConfiguration editor)
    {
        Path = path;
        Document = document;
        Editor = editor;
    }
}
