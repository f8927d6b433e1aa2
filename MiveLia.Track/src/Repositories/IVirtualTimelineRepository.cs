namespace MiveLia.Track.Repositories;

/// <summary>
/// A timeline kept only in memory, fed by live tracks rather than a session file.
/// </summary>
public interface IVirtualTimelineRepository : ITimelineRepository
{
}
