/*
 * Declares the storage operations a track model needs: opening, locating and checking each track's
 * payload, and reading and updating timelines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Context;

public interface IDbContext
{
    Stream OpenPayloadStream(ITrackEntity track, bool create = false, bool writable = false);

    Uri? TryGetPayloadUri(ITrackEntity track);

    bool PayloadFileExists(ITrackEntity track);

    void UpdateTimeline(ITimelineEntity timeline);
    IEnumerable<ITimelineEntity> GetTimelines();
}
