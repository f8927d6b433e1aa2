using System;

namespace MiveLia.Track.Repositories;

/// <summary>
/// Adds live streaming to indexed reads; listeners get sample batches as ReadOnlyMemory.
/// </summary>
public interface IStreamTrackRepository<TSample> : IIndexedTrackRepository<TSample>
{
    // Note that Read(startIndex, count) will be disabled once listeners are being added to OnStreamData
    // When all listeners are removed the Read method will be available again
    event EventHandler<ReadOnlyMemory<TSample>>? OnStreamData;
}
