/*
 * Carries the editor, file path and arguments for a file open; a handler can set Handled and
 * supply the resulting Document.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class OpenFileEventArgs : EventArgs
{
    public bool Handled { get; set; }
    public IEditorConfiguration Editor { get; }
    public string FilePath { get; }
    public List<object> Args { get; }
    public IFileDocument Document { get; set; }

    public OpenFileEventArgs(IEditorConfiguration editor, string filePath, IEnumerable<object> args)
    {
        Editor = editor;
        FilePath = filePath;
        // ToList copies the arguments into a new list, and a null args throws.
        Args = args.ToList();
        Handled = false;
    }
}
