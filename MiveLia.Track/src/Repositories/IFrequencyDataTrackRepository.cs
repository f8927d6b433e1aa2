/*
 * Indexed float-array track whose sample times come from a settable frequency and offset.
 */
using System;

namespace MiveLia.Track.Repositories;

public interface IFrequencyDataTrackRepository : IIndexedTrackRepository<float[]>
{
    TimeSpan Offset { get; set; }
    double Frequency { get; set; }
}
