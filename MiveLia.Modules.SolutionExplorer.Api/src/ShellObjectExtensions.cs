/*
 * Searches a shell object tree depth-first for the node whose file system path equals the given
 * path; returns null if nothing matches or the root has no path.
 */
using QuaneniaSoftware.Shell;
using Brirotra;

namespace MiveLia.Modules.SolutionExplorer.Api;

public static class ShellObjectExtensions
{
    public static IShellObject FindShellObject(this IShellObject root, FileSystemPath searchPath)
    {
        if (root.FileSystemPath == null)
            return null;

        var rootPath = new FileSystemPath(root.FileSystemPath);
        var isMatch = rootPath == searchPath;

        // Return the match
        if (isMatch)
            return root;

        // Children that are not loaded yet are never loaded here, so the result in that case is
        // null.
        if (searchPath.IsChildOf(rootPath) && root.AreChildrenLoaded)
            foreach (var child in root.Children)
                if (FindShellObject(child, searchPath) is { } match)
                    return match;

        return null;
    }
}
