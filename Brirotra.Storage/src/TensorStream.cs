namespace Brirotra.Storage;

/// <summary>An open tensor: a growing list of samples of one shape and element type.</summary>
public abstract class TensorStream : IAsyncDisposable
{
    public abstract StorageShape StorageShape { get; }

    public abstract int Count { get; }

    public abstract ImValueType Type { get; }

    public abstract TensorStreamMode Mode { get; }

    public abstract bool IsTimeCoded { get; }

    public abstract int? Shifted { get; }

    public abstract double? Scale { get; }

    public abstract long? Offset { get; }

    public abstract double? Frequency { get; }

    public abstract CompressionOptions Compression { get; }

    /// <summary>Samples per HDF5 chunk.</summary>
    public abstract int ChunkSize { get; }

    public abstract IReadOnlyDictionary<string, object> Metadata { get; }

    /// <summary>The sample at the index, boxed.</summary>
    public abstract Task<object> GetObjectAsync(int index, CancellationToken cancellationToken = default);

    /// <summary>Changes axis names and labels; the sizes must stay.</summary>
    public abstract Task UpdateShapeAsync(StorageShape shape, CancellationToken cancellationToken = default);

    public abstract ValueTask DisposeAsync();
}

/// <summary>A tensor whose samples are of type T (E[] or TimeCoded&lt;E[]&gt;).</summary>
public abstract class TensorStream<T> : TensorStream
{
    public abstract Task<T> GetAsync(int index, CancellationToken cancellationToken = default);

    public abstract IAsyncEnumerable<T> GetSliceAsync(int start, int count, CancellationToken cancellationToken = default);

    public abstract Task AppendAsync(T sample, CancellationToken cancellationToken = default);

    public abstract Task AppendManyAsync(IAsyncEnumerable<T> samples, CancellationToken cancellationToken = default);

    public override async Task<object> GetObjectAsync(int index, CancellationToken cancellationToken = default)
    {
        return await GetAsync(index, cancellationToken).ConfigureAwait(false);
    }
}
