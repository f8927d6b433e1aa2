namespace Brirotra.Storage;

/// <summary>A storage file of directories, tensors and blobs, each with metadata.</summary>
public interface IStorage : IAsyncDisposable
{
    /// <summary>The entries below a directory (all levels when recursive), without the directory itself.</summary>
    Task<StorageEntry[]> ListAsync(StoragePath path, bool recursive = false, bool includeMetadata = true, CancellationToken cancellationToken = default);

    /// <summary>The entry at the path, or null when there is none.</summary>
    Task<StorageEntry> TryGetAsync(StoragePath path, CancellationToken cancellationToken = default);

    /// <summary>Creates the directory and any missing parents; throws IOException when it already exists.</summary>
    Task CreateDirectoryAsync(StoragePath path, CancellationToken cancellationToken = default);

    Task DeleteAsync(StoragePath path, CancellationToken cancellationToken = default);

    Task MoveAsync(StoragePath source, StoragePath destination, CancellationToken cancellationToken = default);

    Task CopyAsync(StoragePath source, StoragePath destination, IProgress<double> progress = null, CancellationToken cancellationToken = default);

    Task<TensorStream<T>> CreateTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default);

    /// <summary>Creates a Q-format tensor (values shifted by <paramref name="shifted"/> bits).</summary>
    Task<TensorStream<T>> CreateQuantizedTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, int shifted, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default);

    /// <summary>Creates a D-format tensor (value = (stored - offset) * scale).</summary>
    Task<TensorStream<T>> CreateQuantizedTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, double scale, long offset, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default);

    /// <summary>Opens a tensor; its runtime type is TensorStream&lt;E[]&gt; or TensorStream&lt;TimeCoded&lt;E[]&gt;&gt;.</summary>
    Task<TensorStream> OpenTensorAsync(StoragePath path, bool throwIfNotFound = true, TensorStreamMode mode = TensorStreamMode.Read, CancellationToken cancellationToken = default);

    /// <summary>Opens a blob to read, or creates it (replacing any earlier content) to write.</summary>
    Task<BlobStream> OpenBlobAsync(StoragePath path, EntryOpenMode mode = EntryOpenMode.Read, CompressionOptions compression = null,
        ContentType contentType = ContentType.Generic, CancellationToken cancellationToken = default);

    Task<IReadOnlyDictionary<string, object>> GetMetadataAsync(StoragePath path, CancellationToken cancellationToken = default);

    Task SetMetadataAsync(StoragePath path, string key, object value, CancellationToken cancellationToken = default);

    Task RemoveMetadataAsync(StoragePath path, string key, CancellationToken cancellationToken = default);

    Task SetContentTypeAsync(StoragePath path, ContentType contentType, CancellationToken cancellationToken = default);

    /// <summary>Gives the samples of a tensor a new shape with the same number of elements.</summary>
    Task ReshapeAsync(StoragePath path, StorageShape newShape, IProgress<double> progress = null, CancellationToken cancellationToken = default);

    /// <summary>Reorders the sample axes of a tensor.</summary>
    Task TransposeAsync(StoragePath path, int[] axisOrder, IProgress<double> progress = null, CancellationToken cancellationToken = default);

    Task FlushAsync(CancellationToken cancellationToken = default);
}
