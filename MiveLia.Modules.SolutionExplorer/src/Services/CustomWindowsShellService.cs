/*
 * Wraps every shell object that the base Windows shell service creates from a parsing name, so
 * that listing its children goes through the solution explorer. The wrapper forwards names, paths,
 * icons, watching and property change subscriptions to the inner object, but keeps its own child
 * list. On first access it raises the explorer's NodeGetChildren event with a copy of the inner
 * children and caches whatever list the handlers leave in the event arguments. RefreshChildren
 * drops that cache.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using QuaneniaSoftware.Shell;
using MiveLia.Modules.SolutionExplorer.Api;

namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// The explorer's shell service: its shell objects let the explorer's NodeGetChildren handlers
/// change (or replace) the children of a node when they are listed.
/// </summary>
internal class CustomWindowsShellService : WindowsShellService
{
    private readonly SolutionExplorerService _explorer;

    public CustomWindowsShellService(SolutionExplorerService explorer)
    {
        _explorer = explorer;
    }

    public override IShellObject CreateObjectForParsingName(string parsingName)
    {
        return new ExplorerShellObject(base.CreateObjectForParsingName(parsingName), _explorer);
    }

    /// <summary>
    /// A shell object of the file system whose children pass through the explorer's
    /// NodeGetChildren event; everything else is the wrapped object's.
    /// </summary>
    private class ExplorerShellObject : IShellObject
    {
        private readonly IShellObject _inner;
        private readonly SolutionExplorerService _explorer;
        /// <summary>
        /// Null until Children is first read, and again after RefreshChildren; AreChildrenLoaded
        /// reports this cache, not the inner object's state.
        /// </summary>
        private IList<IShellObject> _children;

        public ExplorerShellObject(IShellObject inner, SolutionExplorerService explorer)
        {
            _inner = inner;
            _explorer = explorer;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _inner.PropertyChanged += value;
            remove => _inner.PropertyChanged -= value;
        }

        public string Name { get => _inner.Name; set => _inner.Name = value; }
        public string FileSystemPath => _inner.FileSystemPath;
        public ShellObjectKind Kind => _inner.Kind;
        public bool IsFolder => _inner.IsFolder;
        public bool IsVirtual => _inner.IsVirtual;
        public bool IsLink => _inner.IsLink;
        public bool AreChildrenLoaded => _children != null;
        public bool IsWatching => _inner.IsWatching;
        public ImageSource SmallIcon { get => _inner.SmallIcon; set => _inner.SmallIcon = value; }
        public ImageSource SmallIconOverlay { get => _inner.SmallIconOverlay; set => _inner.SmallIconOverlay = value; }

        public IList<IShellObject> Children
        {
            get
            {
                if (_children == null)
                {
                    // The inner children are copied into a new list, so handlers can add, remove
                    // or replace entries without touching the inner object's list.
                    var e = new TreeNodeChildrenEventArgs(this, _inner.Children.ToList());
                    _explorer.RaiseNodeGetChildren(e);
                    _children = e.Children;
                }
                return _children;
            }
        }

        public void RefreshChildren()
        {
            // Clearing the cache makes the next read of Children raise NodeGetChildren again on
            // the refreshed inner children.
            _children = null;
            _inner.RefreshChildren();
        }

        public void StartWatching() => _inner.StartWatching();

        public void StopWatching() => _inner.StopWatching();
    }
}
