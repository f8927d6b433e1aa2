/*
 * Carries the path of the workspace or solution file being opened.
 */
using System;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class WorkspaceOpeningEventArgs : EventArgs
{
    public string Path { get; }

    public WorkspaceOpeningEventArgs(string path)
    {
        Path = path;
    }
}
