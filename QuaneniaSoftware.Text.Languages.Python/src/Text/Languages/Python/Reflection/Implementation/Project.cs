/*
 * Represents a Python project that owns the active modules, the resolver and the search paths,
 * each created the first time its property is read. Adding a path to SearchPaths raises ItemAdded.
 * The handler then asks the ambient package repository, when one is set, to queue a cache update
 * for that path.
 */
using System.Collections.Generic;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

public class Project : IProject
{
    private IActiveModuleCollection activeModules;

    private object syncRoot;

    private PythonResolver resolver;

    private SimpleObservableCollection<string> searchPaths;

    private void OnSearchPathAdded(object sender, CollectionChangeEventArgs<string> e)
    {
        // The queue request runs under the project's lock object, and it is skipped when the path
        // is null or no repository is set.
        lock (syncRoot)
        {
            if (e.Item != null && AmbientPackageRepositoryProvider.Repository != null)
            {
                AmbientPackageRepositoryProvider.Repository.QueuePackageCacheUpdate(e.Item, true, true);
            }
        }
    }

    public IActiveModuleCollection ActiveModules
    {
        get
        {
            if (activeModules == null)
            {
                activeModules = new ActiveModuleCollection(this);
            }
            return activeModules;
        }
    }

    public IResolver Resolver
    {
        get
        {
            if (resolver != null)
            {
                return resolver;
            }
            resolver = new PythonResolver(this);
            return resolver;
        }
    }

    public IList<string> SearchPaths
    {
        get
        {
            // The handler is hooked once, when the list is first created, so every path added
            // through this list reaches OnSearchPathAdded.
            if (searchPaths == null)
            {
                searchPaths = new SimpleObservableCollection<string>();
                if (searchPaths != null)
                {
                    searchPaths.ItemAdded += OnSearchPathAdded;
                }
            }
            return searchPaths;
        }
    }

    public Project()
    {
        syncRoot = new object();
    }
}
