/*
 * Mutable metadata for one local track, tied at construction to the timeline that owns it; that
 * timeline cannot be reassigned later. The remaining properties describe the payload's timing,
 * values, statistics and labels.
 */
using Brirotra;
using MiveLia.Track.Context;

namespace MiveLia.Track.Entity;

public class TrackEntity : ILocalTrackEntity
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public TrackContextState State { get; set; }

    public TimeCodedType TimeCoded { get; set; }

    /// <summary>
    /// FileName is the payload's path relative to the session file; the session context resolves it
    /// and refuses paths that leave the session directory.
    /// </summary>
    public string? FileName { get; set; }

    public string? PayloadStreamFormat { get; set; }

    public string? PayloadMd5 { get; set; }

    public TimeSpan Offset { get; set; }

    public double Frequency { get; set; }

    public TimeSpan Length { get; set; }

    public TimeSpan Begin { get; set; }

    public TrackValueType ValueType { get; set; }

    public ValueRange ValueTypeRange { get; set; }

    public int Count { get; set; }

    public IRunningStatistics? Statistics { get; set; }

    public bool IsLabelDataTrack { get; set; }

    public IDictionary<string, LabelStats>? LabelsHistogram { get; set; }

    public ValueRange? LabelThreshold { get; set; }

    public Shape? Shape { get; set; }

    public ITimelineEntity Timeline { get; }

    public TrackEntity(ITimelineEntity ownerTimeline)
    {
        Timeline = ownerTimeline;
    }

    public override string ToString() => Name!;
}
