/*
 * Lists three timeline mouse tools: selection, rectangle zoom and panning.
 */
namespace MiveLia.Modules.Timeline.Api
{
    public enum TimelineMouseTool
    {
        Select,
        ZoomRectangle,
        Pan
    }
}
