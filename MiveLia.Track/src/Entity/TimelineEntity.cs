/*
 * A timeline that owns a mutable list of tracks; it gets a fresh random Id on construction, which
 * the setter may replace.
 */
using System.Diagnostics.CodeAnalysis;

namespace MiveLia.Track.Entity;

public class TimelineEntity
    : ITimelineEntity
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public IList<ITrackEntity> Tracks { get; }

    [AllowNull]
    public Guid? OriginalSessionId { get; init; }

    public TimelineEntity()
    {
        Tracks = new List<ITrackEntity>();
        Id = Guid.NewGuid();
    }
}
