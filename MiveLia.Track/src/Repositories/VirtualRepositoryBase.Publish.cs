namespace MiveLia.Track.Repositories;

using System;

public abstract partial class VirtualRepositoryBase<T>
{
    /// <summary>
    /// Appends the samples taken from the update queue to the cache and hands them to the
    /// OnStreamData listeners.
    /// </summary>
    protected virtual void PublishData(Span<T> samples)
    {
        foreach (var sample in samples)
        {
            _cache.Add(sample);
        }

        _cacheAsArray = null;
        RaisePropertyChanged(nameof(SampleCount));
        OnStreamData?.Invoke(this, samples.ToArray());
    }
}
