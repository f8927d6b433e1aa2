using MiveLia.Track.Entity;

namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// A session file (.imsession) found by a scan, with the timeline it holds.
/// </summary>
public class ExistingSession(string filePath, ITimelineEntity timelineEntity)
{
    public string FilePath { get; } = filePath;

    public ITimelineEntity TimelineEntity { get; } = timelineEntity;
}
