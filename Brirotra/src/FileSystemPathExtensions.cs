namespace Brirotra
{
    /// <summary>
    /// Members of <see cref="FileSystemPath"/> that the graph model and its actions read
    /// </summary>
    public static class FileSystemPathExtensions
    {
        extension(FileSystemPath path)
        {
            /// <summary>
            /// True when the path starts at a root: a separator, or a drive letter and colon
            /// </summary>
            public bool IsAbsolute => System.IO.Path.IsPathRooted(path.Path) || (path.Path.Length > 1 && path.Path[1] == ':');
        }
    }
}
