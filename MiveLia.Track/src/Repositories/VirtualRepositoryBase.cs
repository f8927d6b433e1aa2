/*
 * Keeps a read-only track whose samples live in a chunked in-memory cache, and exposes a
 * span-based read over a lazily built array snapshot of that cache. Producers queue items under a
 * lock with AddDataInternally, and UiRefresh swaps the queue out and hands the batch to
 * PublishData. Map rewrites both the cache and the pending queue under the same lock. Feature
 * labels are derived from the shape's dimensions. Save, scan and payload operations are inert here
 * or throw.
 */
namespace MiveLia.Track.Repositories;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Context;
using Brirotra;

public abstract partial class VirtualRepositoryBase<T>
    : IStreamTrackRepository<T>, IIndexedTrackRepository<T>, ITrackRepository, INotifyPropertyChanged, IDisposable, IVirtualRepository
{
    public event EventHandler<ReadOnlyMemory<T>>? OnStreamData;

    /// <summary>
    /// The chunk size is stored so that Map can rebuild the cache with the same chunking.
    /// </summary>
    protected VirtualRepositoryBase(Brirotra.Shape shape, string trackName, int chunkSize)
    {
        _chunkSize = chunkSize;
        Statistics = new RunningStatistics();
        TrackInterval = default;
        _cache = new ChunkedCollection<T>(chunkSize);
        _cacheAsArray = null;

        TrackName = trackName;
        Shape = shape;
        _updateQueue = new List<T>();
        _updateQueueLock = new object();
    }
    
    public string TrackName { get; set; }
    public string SaveDescription { get; }
    public virtual string PayloadStreamFormat { get; }
    public TimeInterval TrackInterval
    {
        get => _trackInterval;
        // The change notification fires only when the value actually differs.
        protected set
        {
            if (_trackInterval == value)
            {
                return;
            }

            _trackInterval = value;
            RaisePropertyChanged(nameof(TrackInterval));
        }
    }
    public RepositoryMode Mode => RepositoryMode.Readonly;
    public bool FullPayloadScanNeeded => false;
    public bool PayloadFileNotFound => false;
    public abstract void AddData(float[] dataBuf, float[] timeBuf);
    public string ErrorMessage { get; } = null;

    public bool CheckPayloadHash()
    {
        return false;
    }

    public void ScanPayload()
    {

    }

    public void RemoveTrack()
    {
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
    
    private readonly int _chunkSize;
    private TimeInterval _trackInterval;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Shape Shape { get; }
    public TimeCodedType TimeCodedType { get; protected set; }
    public int SampleCount => _cache.Count;
    public Span<T> Read(int startIndex, int count)
    {
        // The count is clamped to what the cache holds: with 10 samples, startIndex 8 and count 5,
        // the span covers 2 items.
        var lengthAvailable = count + startIndex > _cache.Count ? _cache.Count - startIndex : count;

        // The snapshot is built once and reused until Map clears it, so reads reflect the cache as
        // of the last snapshot.
        _cacheAsArray ??=_cache.ToArray();

        return new Span<T>(_cacheAsArray, startIndex, lengthAvailable);
    }

    public void ReplaceAll(IEnumerable<T> values)
    {
        throw new NotImplementedException();
    }

    public void CreatePayload(IEnumerable<T> values, params object[] args)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Builds the cartesian product of index names, starting from the last dimension, so each label
    /// lists the last dimension's name first. Unnamed entries become f plus their position. For
    /// example, a shape of 2 unnamed entries then names x and y gives x_f0, x_f1, y_f0, y_f1. A
    /// shape with no dimensions yields a single empty label.
    /// </summary>
    protected internal static IEnumerable<string> GetFeatureLabelsFromShape(Shape shape)
    {
        IEnumerable<string> result = [""];

        for (int d = shape.Count - 1; d >= 0; d--)
        {
            Dimension dim = shape[d];

            IImmutableList<string>? realHeader = dim.IndexNames;

            if (realHeader == null ||
                realHeader?.Count == 0)
                realHeader = Enumerable.Repeat(string.Empty, dim.Size).ToImmutableList();

            result = result.SelectMany(product =>
                realHeader?.Select((item, i) =>
                {
                    if (string.IsNullOrEmpty(product))
                        return string.IsNullOrEmpty(item)
                            ? $"f{i}"
                            : item;

                    return $"{product}_{(string.IsNullOrEmpty(item) ? $"f{i}" : item)}";
                }));
        }

        return result;
    }

    public IEnumerable<string> GetFeatureLabels()
    {
        return GetFeatureLabelsFromShape(Shape);
    }
    
    public virtual bool UiRefresh()
    {
        // The count is checked without the lock as a cheap early exit; the swap itself happens
        // under the lock.
        if (_updateQueue.Count > 0)
        {
            Span<T> queue;

            lock (_updateQueueLock)
            {
                // The list is replaced rather than cleared, so the span stays valid for publishing
                // while new items go to the fresh list outside the lock.
                queue = CollectionsMarshal.AsSpan(_updateQueue);
                _updateQueue = [];
            }

            PublishData(queue);

            return true;
        }
        return false;
    }
    
    protected void AddDataInternally(T item)
    {
        lock (_updateQueueLock)
        {
            _updateQueue.Add(item);
        }
    }

    protected void Map(Func<T, T> map)
    {
        // Holding the queue lock keeps items from being added while the cache and queue are both
        // remapped.
        lock (_updateQueueLock)
        {
            var newCache = new ChunkedCollection<T>(_chunkSize);

            foreach (var value in _cache.Select(map))
            {
                newCache.Add(value);
            }

            _cache = newCache;
            // Dropping the snapshot makes the next Read rebuild it from the mapped cache.
            _cacheAsArray = null;
            _updateQueue = _updateQueue.Select(map).ToList();
        }
    }
    
    public void Clear()
    {
        throw new NotImplementedException();
    }

    public void Append(IEnumerable<T> values)
    {
        throw new NotImplementedException();
    }
    
    private List<T> _updateQueue;
    private object _updateQueueLock;
    
    private ChunkedCollection<T> _cache;
    private T[]? _cacheAsArray;

    public IRunningStatistics Statistics { get; }

}
