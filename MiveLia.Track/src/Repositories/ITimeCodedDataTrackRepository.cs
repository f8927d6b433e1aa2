/*
 * Indexed track of time-coded float arrays, readable by time range, with offset shifting and
 * explicit payload writing.
 */
using System;
using Brirotra;

namespace MiveLia.Track.Repositories;
public interface ITimeCodedDataTrackRepository : IIndexedTrackRepository<TimeCoded<float[]>>
{
    Span<TimeCoded<float[]>> Read(TimeSpan start, TimeSpan end);

    void AdjustOffset(TimeSpan delta);
    void WritePayload();
}
