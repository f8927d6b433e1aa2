/*
 * Carries a newly created shell tree node; handlers can also replace ShellObject.
 */
using System;
using QuaneniaSoftware.Shell;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class TreeNodeCreatedEventArgs : EventArgs
{
    public IShellObject ShellObject { get; set; }

    public TreeNodeCreatedEventArgs(IShellObject shellObject)
    {
        ShellObject = shellObject;
    }
}
