using MiveLia.Shell.Api.Document;

namespace MiveLia.Shell.Api.Helpers;

/// <summary>
/// Base of tool windows, docked at <see cref="DefaultDockSide"/> (left by default).
/// </summary>
public abstract class ToolBase : DockingItemBase, ITool
{
    private ToolDockSide _defaultDockSide;
    private ToolState _state;

    public override bool IsTool => true;

    public ToolDockSide DefaultDockSide { get => _defaultDockSide; set => SetProperty(ref _defaultDockSide, value); }

    public ToolState State { get => _state; set => SetProperty(ref _state, value); }
}
