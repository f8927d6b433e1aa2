using System;
using Brirotra;

namespace MiveLia.Track.Repositories;

/// <summary>
/// A track of time-coded labels.
/// </summary>
public interface ILabelTrackRepository : IIndexedTrackRepository<TimeCoded<ILabelPrimitive>>
{
    /// <summary>
    /// All labels of the track.
    /// </summary>
    Span<TimeCoded<ILabelPrimitive>> Read() => Read(0, SampleCount);
}
