/*
 * A named virtual node that reports itself as a folder with a folder icon; the library folder
 * builds its category tree from these and finds existing categories by this type.
 */
using QuaneniaSoftware.Shell;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Explorer;

public class VirtualDirectoryShellObject : VirtualShellObject
{
    public VirtualDirectoryShellObject(IShellService shellService, string name) : base(shellService, name)
    {
        SmallIcon = Images.FromResource("IconsExtra/Folder_16x.png", "MiveLia.Wpf");
    }

    public override ShellObjectKind Kind => ShellObjectKind.Folder;

    public override bool IsFolder => true;
}
