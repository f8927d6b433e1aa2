/*
 * A named timeline with a fixed id, an optional source session id and a list of tracks.
 */
using System;
using System.Collections.Generic;

namespace MiveLia.Track.Entity;

public interface ITimelineEntity
{
    Guid Id { get; }

    Guid? OriginalSessionId { get; }

    string Name { get; set; }

    IList<ITrackEntity> Tracks { get; }
}
