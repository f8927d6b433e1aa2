/*
 * Declares a settable integer display index alongside a read-only boolean flag.
 */
namespace MiveLia.Modules.Timeline.Api
{
    public interface ITrackOverview
    {
        int DisplayIndex { get; set; }
        bool HasDisplayIndex { get; }
    }
}
