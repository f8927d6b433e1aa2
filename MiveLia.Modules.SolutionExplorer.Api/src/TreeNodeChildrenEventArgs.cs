/*
 * Carries a parent node and a settable children list, so a NodeGetChildren handler can supply or
 * replace virtualized child nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuaneniaSoftware.Shell;

namespace MiveLia.Modules.SolutionExplorer.Api;

public class TreeNodeChildrenEventArgs : EventArgs
{
    public IShellObject Parent { get; }
    public IList<IShellObject> Children { get; set; }

    public TreeNodeChildrenEventArgs(IShellObject parent, IList<IShellObject> children)
    {
        Parent = parent;
        Children = children;
    }
}
