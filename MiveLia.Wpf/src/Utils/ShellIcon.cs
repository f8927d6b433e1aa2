using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// The icons Windows shows for folders and file types. The files need not exist. Callers own (and
/// dispose) the returned icons.
/// </summary>
public static class ShellIcon
{
    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_LARGEICON = 0x0;
    private const uint SHGFI_SMALLICON = 0x1;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    public static Icon GetSmallFolderIcon() => GetIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_SMALLICON);

    public static Icon GetLargeFolderIcon() => GetIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_LARGEICON);

    /// <summary>
    /// The extension may be given with or without the dot, or as a file name ("a.py").
    /// </summary>
    public static Icon GetSmallIconFromExtension(string extension) => GetIcon(FileName(extension), FILE_ATTRIBUTE_NORMAL, SHGFI_SMALLICON);

    public static Icon GetLargeIconFromExtension(string extension) => GetIcon(FileName(extension), FILE_ATTRIBUTE_NORMAL, SHGFI_LARGEICON);

    private static string FileName(string extension)
    {
        var ext = Path.GetExtension(extension);
        return "file" + (string.IsNullOrEmpty(ext) ? "." + extension.TrimStart('.') : ext);
    }

    private static Icon GetIcon(string path, uint attributes, uint size)
    {
        var info = new SHFILEINFO();
        SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | size);
        if (info.hIcon == IntPtr.Zero)
            return (Icon)SystemIcons.WinLogo.Clone();

        // The handle is copied into a managed icon and released.
        var icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
        DestroyIcon(info.hIcon);
        return icon;
    }
}
