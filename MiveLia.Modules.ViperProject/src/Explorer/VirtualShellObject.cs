/*
 * Base for shell nodes with no file behind them: IsVirtual is true, the name comes from the
 * constructor, and every icon, overlay, thumbnail and tooltip is a plain settable property that
 * owners assign directly.
 */
using System.Windows.Media;
using QuaneniaSoftware.Shell;

namespace MiveLia.Modules.ViperProject.Explorer;

public abstract class VirtualShellObject : ShellObjectBase
{
    protected VirtualShellObject(IShellService shellService, string name) : base(shellService)
    {
        Name = name;
    }

    /// <summary>
    /// Settable; the library folder's CreatePath compares it with == to reuse existing categories,
    /// which is an ordinal, case-sensitive match.
    /// </summary>
    public override string? Name { get; set; }

    public override object? ToolTip { get; set; }

    public override bool IsVirtual => true;

    public override ImageSource? ExtraLargeIcon { get; set; }

    public override ImageSource? ExtraLargeIconOverlay { get; set; }

    public override ImageSource? ExtraLargeThumbnail { get; set; }

    public override ImageSource? LargeIcon { get; set; }

    public override ImageSource? LargeIconOverlay { get; set; }

    public override ImageSource? LargeThumbnail { get; set; }

    public override ImageSource? MediumIcon { get; set; }

    public override ImageSource? MediumIconOverlay { get; set; }

    public override ImageSource? MediumThumbnail { get; set; }

    public override ImageSource? SmallIcon { get; set; }

    public override ImageSource? SmallIconOverlay { get; set; }
}
