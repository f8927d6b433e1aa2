/*
 * Serves track payloads from local files only. Streams open read-only from the track's FileName,
 * and payload URIs are built from that same name. Any other track type throws
 * NotSupportedException, and so do both timeline methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Context;

public class DummySessionContext : IDummySessionContext
{
    public Stream OpenPayloadStream(ITrackEntity track, bool create = false, bool writable = false)
    {
        if (track is ILocalTrackEntity l)
            return File.Open(l.FileName, FileMode.Open, FileAccess.Read);
        throw new NotSupportedException();
    }

    public Uri TryGetPayloadUri(ITrackEntity track)
    {
        if (track is ILocalTrackEntity l)
            return new Uri(l.FileName);

        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns true for every track without touching the file system.
    /// </summary>
    public bool PayloadFileExists(ITrackEntity track) => true;

    public void UpdateTimeline(ITimelineEntity timeline)
    {
        throw new NotSupportedException();
    }

    public IEnumerable<ITimelineEntity> GetTimelines()
    {
        throw new NotSupportedException();
    }
}
