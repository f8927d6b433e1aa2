/*
 * Mouse tool choices; only Annotate lets a drag draw annotation boxes.
 */
namespace MiveLia.Modules.ImageSession.ViewModels;

public enum MouseTool
{
    Pan,
    Annotate
}
