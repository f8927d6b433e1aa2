/*
 * Carries the workspace path, as passed with the WorkspaceChanged event.
 */
using System;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class OpenWorkspaceEventArgs : EventArgs
{
    public string WorkspacePath { get; }

    public OpenWorkspaceEventArgs(string workspace)
    {
        WorkspacePath = workspace;
    }
}
