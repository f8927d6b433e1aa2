// Stand-in for the Windows API Code Pack's ShellObject and the video properties the callers read:
// a device stand-in. There is no Windows Shell property system here, so no file parses.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        /// <summary>
        /// Always null here: the Windows Shell is not present to parse the file.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName) => null;

        public ShellProperties Properties { get; } = new();
    }

    public class ShellProperties
    {
        public ShellSystemProperties System { get; } = new();
    }

    public class ShellSystemProperties
    {
        public ShellVideoProperties Video { get; } = new();
    }

    public class ShellVideoProperties
    {
        public ShellProperty<uint?> FrameRate { get; } = new();
        public ShellProperty<uint?> FrameWidth { get; } = new();
        public ShellProperty<uint?> FrameHeight { get; } = new();
    }

    public class ShellProperty<T>
    {
        public T Value { get; }
    }
}
