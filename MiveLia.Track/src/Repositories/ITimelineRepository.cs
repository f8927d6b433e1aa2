using System.Collections.Generic;
using MiveLia.Track.Context;
using Brirotra;

namespace MiveLia.Track.Repositories;

/// <summary>
/// Timeline contains tracks.
/// Note that Timeline and tracks have separate lifetimes, multiple Timelines can use same Tracks. 
/// </summary>
public interface ITimelineRepository
{
    IEnumerable<ITrackRepository> Tracks { get; }

    /// <summary>
    /// frequency may be null; FixedFrequency coding derives sample length as 1 / Frequency.
    /// </summary>
    ITrackRepository AddNewTrack(string name, string fileName, string payloadStreamFormat, TimeCodedType timeCoded, Shape shape, double? frequency = null);
    /// <summary>
    /// Unlike AddNewTrack, frequency has no default here, so callers must pass it, even as null.
    /// </summary>
    ITrackRepository CloneTrack(string sourceTrackFileName, string targetTrackName, string targetTrackFileName, TimeCodedType timeCoded, Shape shape, double? frequency);
}
