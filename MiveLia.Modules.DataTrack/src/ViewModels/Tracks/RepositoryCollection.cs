/*
 * Exposes an indexed track repository as a read-only list that data-bound controls can observe.
 * Count and the indexer read straight from the repository, and enumeration reads it in chunks.
 * Every mutating IList member throws ReadOnlyException. Sample-count changes become Count notices
 * and shape changes become a Reset, both raised through DispatcherHelper, while streaming
 * repositories push an Add notice for each batch of new data. Explicit disposal unhooks the events
 * and disposes the repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using MiveLia.Track;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks;

internal class RepositoryCollection<T> : IReadOnlyList<T>, IList, INotifyPropertyChanged, INotifyCollectionChanged, IDisposable
{
    private readonly IIndexedTrackRepository<T> _repository;

    public RepositoryCollection(IIndexedTrackRepository<T> repository)
    {
        _repository = repository;
        _repository.PropertyChanged += RepositoryPropertyChanged;
        // Streaming repositories additionally push newly arrived data through OnStreamData.
        if (_repository is IStreamTrackRepository<T> stream)
            stream.OnStreamData += Stream_OnStreamData;
    }

    private void Stream_OnStreamData(object sender, ReadOnlyMemory<T> e)
    {
        // The batch is copied into an array for the Add event; unlike the property notices, it is
        // raised on the caller's thread.
        RaiseCollectionAdded(e.ToArray());
    }

    private void RepositoryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(_repository.SampleCount):
                DispatcherHelper.Invoke(() => RaisePropertyChanged(nameof(Count)));
                break;
            case nameof(_repository.Shape):
                // Streaming repositories get no Reset on shape changes; their new data arrives
                // through Add notices instead.
                if (_repository is not IStreamTrackRepository<T>)
                    DispatcherHelper.Invoke(() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
                break;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        // Example: with 2,500,000 samples the reads start at 0, 1,000,000 and 2,000,000, the last
        // returning 500,000; the index advances by the number actually read.
        const int chunkSize = 1000_000;
        int index = 0;
        while (index < _repository.SampleCount)
        {
            T[] list = _repository.Read(index, chunkSize).ToArray();
            index += list.Length;
            foreach (T i in list)
                yield return i;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void CopyTo(Array array, int index)
    {
        // Reads the whole repository in one call starting at sample 0.
        _repository.Read(0, Int32.MaxValue).ToArray().CopyTo(array, index);
    }

    public int Count => _repository.SampleCount;
    public bool IsSynchronized { get; }
    public object SyncRoot { get; }

    public int Add(object value)
    {
        throw new ReadOnlyException();
    }

    public void Clear()
    {
        throw new ReadOnlyException();
    }

    public bool Contains(object value)
    {
        return IndexOf(value) >= 0;
    }

    public int IndexOf(object value)
    {
        // Values that are not a T, including null, are reported as absent.
        if (value is not T item)
            return -1;
        int index = 0;
        // A linear scan over the chunked enumeration, so it reads the repository from the start.
        foreach (T element in this)
        {
            if (EqualityComparer<T>.Default.Equals(element, item))
                return index;
            index++;
        }
        return -1;
    }

    public void Insert(int index, object value)
    {
        throw new ReadOnlyException();
    }

    public void Remove(object value)
    {
        throw new ReadOnlyException();
    }

    public void RemoveAt(int index)
    {
        throw new ReadOnlyException();
    }

    public bool IsFixedSize { get; }
    public bool IsReadOnly => true;

    object IList.this[int index]
    {
        get => this[index];
        set => throw new ReadOnlyException();
    }

    /// <summary>
    /// Each access reads one sample from the repository.
    /// </summary>
    public T this[int index] => _repository.Read(index, 1)[0];

    public event PropertyChangedEventHandler PropertyChanged;
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void RaiseCollectionAdded(IList<T> items)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)items));
    }
    /// <summary>
    /// Public so owners can force bound views to re-read every item, as the time-coded track does
    /// after shifting its offset.
    /// </summary>
    public void RaiseReset()
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private void ReleaseUnmanagedResources()
    {
        _repository.PropertyChanged -= RepositoryPropertyChanged;
        if (_repository is IStreamTrackRepository<T> stream)
            stream.OnStreamData -= Stream_OnStreamData;
    }

    private void Dispose(bool disposing)
    {
        // Event handlers are unhooked on explicit disposal and from the finalizer, but the
        // repository is disposed only on explicit disposal.
        ReleaseUnmanagedResources();
        if (disposing)
        {
            _repository?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~RepositoryCollection()
    {
        Dispose(false);
    }
}
