// Stand-in for members of QuaneniaSoftware.Shell (the commercial shell tree) that the shell's
// modules call (issue D1); kept apart from the stand-in's main files.
namespace QuaneniaSoftware.Shell
{
    public static class ShellObjectForShellExtensions
    {
        extension(IShellObject shellObject)
        {
            /// <summary>
            /// Whether the object is a shell link (a .lnk file).
            /// </summary>
            public bool IsLink => shellObject.FileSystemPath?.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true;
        }
    }
}
