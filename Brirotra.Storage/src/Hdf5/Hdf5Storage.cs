/*
 * Implements IStorage on one HDF5 file whose id is held in _fileId. Groups act as directories, and
 * datasets hold tensors (one row per sample along an unlimited first axis) or blobs
 * (one-dimensional bytes). Attributes hold metadata, with prefixed names such as __kind and
 * __content_type reserved for the storage's own bookkeeping. Every method works synchronously and
 * returns an already completed task. Lookups go through GetEntry, which checks the link path
 * before opening anything, while creation goes through EnsureParents so missing parent groups
 * appear on demand. TensorInfo describes tensor layout; it is written onto the dataset at creation
 * and read back on open, list and rewrite.
 */
using System.Runtime.InteropServices;
using HDF.PInvoke;

namespace Brirotra.Storage.Hdf5;

/// <summary>
/// A storage file in HDF5: directories are groups, tensors and blobs are datasets, metadata are
/// attributes. The C library is not thread-safe, so every call runs to its end before returning.
/// </summary>
public sealed class Hdf5Storage : IStorage
{
    /// <summary>
    /// This is the chunk length for blob datasets; since blobs hold one unsigned byte per element,
    /// it is also the chunk's element count, and it is recorded in the __chunk attribute.
    /// </summary>
    private const int BlobChunkBytes = 16 * 1024;

    /// <summary>
    /// DisposeAsync closes this id and sets it to 0, so a second DisposeAsync does nothing.
    /// </summary>
    private long _fileId;

    private Hdf5Storage(long fileId)
    {
        _fileId = fileId;
    }

    /// <summary>Opens (Open; Read and Metadata read-only) or creates (Create opens an existing file, CreateNew fails on one) a storage file.</summary>
    public static Task<Hdf5Storage> OpenAsync(string filePath, EntryOpenMode mode, CancellationToken cancellationToken = default)
    {
        Hdf5Native.Init();
        // Create makes a new, truncated file only when none exists, and otherwise opens read-write
        // like Open. CreateNew uses exclusive creation, which fails on an existing file. Read and
        // Metadata open read-only.
        long id = mode switch
        {
            EntryOpenMode.Create when !File.Exists(filePath) => H5F.create(filePath, H5F.ACC_TRUNC),
            EntryOpenMode.CreateNew => H5F.create(filePath, H5F.ACC_EXCL),
            EntryOpenMode.Read or EntryOpenMode.Metadata => H5F.open(filePath, H5F.ACC_RDONLY),
            _ => H5F.open(filePath, H5F.ACC_RDWR)
        };
        if (id < 0)
        {
            throw new IOException($"Cannot open '{filePath}' as an HDF5 file");
        }
        return Task.FromResult(new Hdf5Storage(id));
    }

    private static string Name(StoragePath path) => path.FullPath;

    public Task<StorageEntry[]> ListAsync(StoragePath path, bool recursive = false, bool includeMetadata = true, CancellationToken cancellationToken = default)
    {
        // Metadata is skipped for this check; a missing path throws DirectoryNotFoundException,
        // and a blob or tensor throws InvalidOperationException.
        var entry = GetEntry(path, false) ?? throw new DirectoryNotFoundException($"Directory not found: '{path}'");
        if (entry.Type != EntryType.Directory)
        {
            throw new InvalidOperationException($"'{path}' is not a directory");
        }
        var result = new List<StorageEntry>();
        // When recursive is set, entries come out depth first, with each directory followed by its
        // descendants before its next sibling.
        AddChildren(Name(path), recursive, includeMetadata, result);
        return Task.FromResult(result.ToArray());
    }

    private void AddChildren(string groupName, bool recursive, bool includeMetadata, List<StorageEntry> result)
    {
        // The child names are read and the group is closed before any child is examined, so no
        // group handle stays open across the recursion.
        long group = Hdf5Native.Check(H5G.open(_fileId, groupName), "H5Gopen " + groupName);
        string[] names;
        try
        {
            names = Hdf5Native.ChildNames(group);
        }
        finally
        {
            H5G.close(group);
        }
        foreach (string name in names)
        {
            // Trimming the slash keeps the root from producing "//a": "/" plus "a" gives "/a".
            var child = new StoragePath(groupName.TrimEnd('/') + "/" + name);
            var entry = GetEntry(child, includeMetadata);
            result.Add(entry);
            if (recursive && entry.Type == EntryType.Directory)
            {
                AddChildren(Name(child), recursive, includeMetadata, result);
            }
        }
    }

    public Task<StorageEntry> TryGetAsync(StoragePath path, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(GetEntry(path, true));
    }

    private StorageEntry GetEntry(StoragePath path, bool includeMetadata)
    {
        string name = Name(path);
        // The path is checked first because opening a missing object would fail, and Check would
        // throw instead of returning null.
        if (!Hdf5Native.Exists(_fileId, name))
        {
            return null;
        }
        long obj = Hdf5Native.Check(H5O.open(_fileId, name), "H5Oopen " + name);
        try
        {
            var metadata = includeMetadata ? Hdf5Native.ReadAttributes(obj, system: false) : null;
            if (H5I.get_type(obj) == H5I.type_t.GROUP)
            {
                return new StorageEntry(path, EntryType.Directory, null, null, null, null, null, null, false, metadata);
            }
            // This is the number of bytes the dataset occupies in the file, which can be below the
            // logical length when deflate is on.
            long physical = (long)H5D.get_storage_size(obj);
            // Only the __kind attribute written by OpenBlobAsync marks a blob; every other dataset
            // is read as a tensor.
            if (Hdf5Native.ReadAttribute(obj, "__kind") as string == "blob")
            {
                long length = Extent(obj)[0];
                // A missing or unparsable __content_type falls back to Generic, since TryParse
                // fails on null.
                var contentType = Enum.TryParse<ContentType>(Hdf5Native.ReadAttribute(obj, "__content_type") as string, out var c) ? c : ContentType.Generic;
                return new StorageEntry(path, EntryType.Blob, length, null, null, null, null, null, false, metadata, physical, contentType);
            }
            var info = TensorInfo.Read(obj);
            // The first extent counts the stored rows, and the logical length is rows times row
            // bytes, so 10 rows of 32 bytes give 320.
            long count = Extent(obj)[0];
            return new StorageEntry(path, EntryType.Tensor, count * info.RowBytes, null, info.Shape, count, info.Type, info.Frequency,
                info.IsTimeCoded, metadata, physical, info.ContentType);
        }
        finally
        {
            H5O.close(obj);
        }
    }

    private static long[] Extent(long datasetId)
    {
        long space = H5D.get_space(datasetId);
        var dims = new ulong[H5S.get_simple_extent_ndims(space)];
        H5S.get_simple_extent_dims(space, dims, null);
        H5S.close(space);
        return dims.Select(d => (long)d).ToArray();
    }

    public Task CreateDirectoryAsync(StoragePath path, CancellationToken cancellationToken = default)
    {
        string name = Name(path);
        // An existing entry of any kind, group or dataset, blocks creation with an IOException.
        if (Hdf5Native.Exists(_fileId, name))
        {
            throw new IOException($"Entry already exists: '{path}'");
        }
        EnsureParents(name);
        H5G.close(Hdf5Native.Check(H5G.create(_fileId, name), "H5Gcreate " + name));
        return Task.CompletedTask;
    }

    /// <summary>Creates the missing groups above a name.</summary>
    private void EnsureParents(string name)
    {
        // Every segment but the last is a parent, so "/a/b/c" ensures "/a" and then "/a/b".
        // Walking from the top keeps each H5L.exists call valid, because the link above it has
        // just been confirmed or created. A one-segment name creates nothing.
        string current = "";
        var parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts.Take(parts.Length - 1))
        {
            current += "/" + part;
            if (H5L.exists(_fileId, current) <= 0)
            {
                H5G.close(Hdf5Native.Check(H5G.create(_fileId, current), "H5Gcreate " + current));
            }
        }
    }

    private string RequireExisting(StoragePath path)
    {
        string name = Name(path);
        if (!Hdf5Native.Exists(_fileId, name))
        {
            throw new FileNotFoundException($"Entry not found: '{path}'");
        }
        return name;
    }

    public Task DeleteAsync(StoragePath path, CancellationToken cancellationToken = default)
    {
        string name = RequireExisting(path);
        // Deleting "/" is refused; removing any other link also removes access to everything below
        // a group.
        if (name == "/")
        {
            throw new InvalidOperationException("The root cannot be deleted");
        }
        Hdf5Native.Check(H5L.delete(_fileId, name), "H5Ldelete " + name);
        return Task.CompletedTask;
    }

    public Task MoveAsync(StoragePath source, StoragePath destination, CancellationToken cancellationToken = default)
    {
        string from = RequireExisting(source);
        string to = Name(destination);
        // Missing parents of the destination are created first; H5Lmove fails, and Check throws,
        // when the destination name is already taken.
        EnsureParents(to);
        Hdf5Native.Check(H5L.move(_fileId, from, _fileId, to), $"H5Lmove {from} {to}");
        return Task.CompletedTask;
    }

    public Task CopyAsync(StoragePath source, StoragePath destination, IProgress<double> progress = null, CancellationToken cancellationToken = default)
    {
        string from = RequireExisting(source);
        string to = Name(destination);
        EnsureParents(to);
        // The object, including everything below a group, is copied in a single call, so progress
        // only ever receives the final 1.0.
        Hdf5Native.Check(H5O.copy(_fileId, from, _fileId, to), $"H5Ocopy {from} {to}");
        progress?.Report(1.0);
        return Task.CompletedTask;
    }

    public Task<TensorStream<T>> CreateTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(CreateTensor<T>(path, NewInfo<T>(shape, type, frequency, compression, contentType), mode));
    }

    public Task<TensorStream<T>> CreateQuantizedTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, int shifted, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default)
    {
        if (!type.IsQFormat())
        {
            throw new ArgumentException($"Type {type} is not a Q format type");
        }
        var info = NewInfo<T>(shape, type, frequency, compression, contentType);
        info.Shifted = shifted;
        return Task.FromResult(CreateTensor<T>(path, info, mode));
    }

    public Task<TensorStream<T>> CreateQuantizedTensorAsync<T>(StoragePath path, StorageShape shape, ImValueType type, double scale, long offset, double? frequency = null,
        TensorStreamMode mode = TensorStreamMode.Write, CompressionOptions compression = null, ContentType contentType = ContentType.Generic,
        CancellationToken cancellationToken = default)
    {
        if (!type.IsDFormat())
        {
            throw new ArgumentException($"Type {type} is not a D format type");
        }
        var info = NewInfo<T>(shape, type, frequency, compression, contentType);
        info.Scale = scale;
        info.Offset = offset;
        return Task.FromResult(CreateTensor<T>(path, info, mode));
    }

    private static TensorInfo NewInfo<T>(StorageShape shape, ImValueType type, double? frequency, CompressionOptions compression, ContentType contentType)
    {
        // Rank must be at least one and every dimension positive, so a shape of 3x0 throws.
        if (shape.Rank == 0 || shape.Dimensions.Any(d => d.Size <= 0))
        {
            throw new ArgumentException($"Invalid tensor shape: {shape}");
        }
        // A TimeCoded<> sample type marks the tensor as time-coded, which changes the dataset
        // layout in CreateDataset.
        var info = new TensorInfo
        {
            Type = type,
            Shape = shape,
            IsTimeCoded = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(TimeCoded<>),
            Frequency = frequency,
            Compression = Supported(compression),
            ContentType = contentType,
        };
        // The target is about 4096 bytes of rows per chunk, using integer division clamped to
        // 1..1024 rows: RowBytes 16 gives 256, RowBytes 8000 gives 0 and so 1, and RowBytes 2
        // gives 2048 and so 1024.
        info.ChunkSize = Math.Clamp(4096 / info.RowBytes, 1, 1024);
        return info;
    }

    /// <summary>Deflate (gzip) is the compression this HDF5 build has; the others are refused.</summary>
    private static CompressionOptions Supported(CompressionOptions compression)
    {
        // Both null and None yield CompressionOptions.None, so later code never sees null; Deflate
        // passes through with its level.
        if (compression == null || compression.Type == CompressionType.None)
        {
            return CompressionOptions.None;
        }
        if (compression.Type != CompressionType.Deflate)
        {
            throw new NotSupportedException($"Compression {compression.Type} is not available; use gzip or none");
        }
        return compression;
    }

    private TensorStream<T> CreateTensor<T>(StoragePath path, TensorInfo info, TensorStreamMode mode)
    {
        // The dataset is created first, then TensorInfo writes its attributes onto it, and the
        // still-open id is handed to the stream.
        long dataset = CreateDataset(Name(path), info);
        info.Write(dataset);
        // Write is always added to the requested mode, so the stream for a new tensor is writable
        // even if Read was asked for.
        return new Hdf5TensorStream<T>(dataset, info, mode | TensorStreamMode.Write);
    }

    /// <summary>Creates the empty, extendible, chunked dataset of a tensor.</summary>
    private long CreateDataset(string name, TensorInfo info)
    {
        if (Hdf5Native.Exists(_fileId, name))
        {
            throw new IOException($"Entry already exists: '{name}'");
        }
        EnsureParents(name);
        // Time-coded tensors drop the sample dimensions and store each sample as one element of
        // the file type, making the dataset one-dimensional.
        ulong[] sampleDims = info.IsTimeCoded ? [] : info.SampleDims;
        ulong[] dims = [0, .. sampleDims];
        ulong[] maxDims = [H5S.UNLIMITED, .. sampleDims];
        // With sample dims [3,4] and ChunkSize 256, this gives dims [0,3,4], max dims
        // [unlimited,3,4] and chunk [256,3,4], so the dataset starts empty and grows only along
        // the first axis.
        ulong[] chunk = [(ulong)info.ChunkSize, .. sampleDims];
        return CreateChunked(name, info.CreateFileType(), info.IsTimeCoded, dims, maxDims, chunk, info.Compression);
    }

    private long CreateChunked(string name, long type, bool closeType, ulong[] dims, ulong[] maxDims, ulong[] chunk, CompressionOptions compression)
    {
        // HDF5 accepts an unlimited dimension only with chunked layout, which is why the chunk
        // size is set on the creation property list.
        long space = H5S.create_simple(dims.Length, dims, maxDims);
        long plist = H5P.create(H5P.DATASET_CREATE);
        try
        {
            H5P.set_chunk(plist, chunk.Length, chunk);
            if (compression.Type == CompressionType.Deflate)
            {
                H5P.set_deflate(plist, (uint)compression.Level);
            }
            // The returned dataset id stays open and belongs to the caller; the property list, the
            // dataspace and, when closeType is set, the type are released here.
            return Hdf5Native.Check(H5D.create(_fileId, name, type, space, H5P.DEFAULT, plist), "H5Dcreate " + name);
        }
        finally
        {
            H5P.close(plist);
            H5S.close(space);
            if (closeType)
            {
                H5T.close(type);
            }
        }
    }

    public Task<TensorStream> OpenTensorAsync(StoragePath path, bool throwIfNotFound = true, TensorStreamMode mode = TensorStreamMode.Read, CancellationToken cancellationToken = default)
    {
        var entry = GetEntry(path, false);
        // Only a missing path returns null when throwIfNotFound is false; an existing entry that
        // is not a tensor still throws.
        if (entry == null && !throwIfNotFound)
        {
            return Task.FromResult<TensorStream>(null);
        }
        if (entry == null || entry.Type != EntryType.Tensor)
        {
            throw new FileNotFoundException($"Tensor not found: '{path}'");
        }
        return Task.FromResult(OpenTensor(Name(path), mode));
    }

    private TensorStream OpenTensor(string name, TensorStreamMode mode)
    {
        long dataset = Hdf5Native.Check(H5D.open(_fileId, name), "H5Dopen " + name);
        var info = TensorInfo.Read(dataset);
        // The sample type is rebuilt from the stored element type, so float elements give
        // Hdf5TensorStream<float[]>, or Hdf5TensorStream<TimeCoded<float[]>> when time-coded; the
        // stream is created by reflection with the open dataset.
        Type array = info.ElementType.MakeArrayType();
        Type sample = info.IsTimeCoded ? typeof(TimeCoded<>).MakeGenericType(array) : array;
        return (TensorStream)Activator.CreateInstance(typeof(Hdf5TensorStream<>).MakeGenericType(sample), dataset, info, mode);
    }

    public Task<BlobStream> OpenBlobAsync(StoragePath path, EntryOpenMode mode = EntryOpenMode.Read, CompressionOptions compression = null,
        ContentType contentType = ContentType.Generic, CancellationToken cancellationToken = default)
    {
        string name = Name(path);
        bool exists = Hdf5Native.Exists(_fileId, name);
        // These modes open only an existing blob, and never as writable; a missing path, a group
        // or a tensor throws FileNotFoundException.
        if (mode is EntryOpenMode.Read or EntryOpenMode.Open or EntryOpenMode.Metadata)
        {
            var entry = exists ? GetEntry(path, false) : null;
            if (entry == null || entry.Type != EntryType.Blob)
            {
                throw new FileNotFoundException($"Blob not found: '{path}'");
            }
            return Task.FromResult<BlobStream>(new Hdf5BlobStream(Hdf5Native.Check(H5D.open(_fileId, name), "H5Dopen " + name), writable: false));
        }
        // In the other modes, an existing entry of any kind is deleted and replaced; only
        // CreateNew refuses.
        if (exists)
        {
            if (mode == EntryOpenMode.CreateNew)
            {
                throw new IOException($"Entry already exists: '{path}'");
            }
            Hdf5Native.Check(H5L.delete(_fileId, name), "H5Ldelete " + name);
        }
        EnsureParents(name);
        var applied = Supported(compression);
        long dataset = CreateChunked(name, H5T.NATIVE_UCHAR, false, [0], [H5S.UNLIMITED], [BlobChunkBytes], applied);
        // GetEntry reads these attributes to classify the dataset as a blob and report its content
        // type; the level is stored even when compression is None.
        Hdf5Native.WriteAttribute(dataset, "__kind", "blob");
        Hdf5Native.WriteAttribute(dataset, "__content_type", contentType.ToString());
        Hdf5Native.WriteAttribute(dataset, "__compression", applied.Type.ToString());
        Hdf5Native.WriteAttribute(dataset, "__compression_level", applied.Level);
        Hdf5Native.WriteAttribute(dataset, "__chunk", BlobChunkBytes);
        return Task.FromResult<BlobStream>(new Hdf5BlobStream(dataset, writable: true));
    }

    /// <summary>Runs an action on the open object at the path.</summary>
    private T WithObject<T>(StoragePath path, Func<long, T> action)
    {
        // The object is closed even when the action throws; the action's result is returned, which
        // is why the metadata writers return a dummy 0.
        string name = RequireExisting(path);
        long obj = Hdf5Native.Check(H5O.open(_fileId, name), "H5Oopen " + name);
        try
        {
            return action(obj);
        }
        finally
        {
            H5O.close(obj);
        }
    }

    public Task<IReadOnlyDictionary<string, object>> GetMetadataAsync(StoragePath path, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(WithObject(path, obj => Hdf5Native.ReadAttributes(obj, system: false)));
    }

    public Task SetMetadataAsync(StoragePath path, string key, object value, CancellationToken cancellationToken = default)
    {
        // Prefixed keys would mix with the storage's own attributes and would never show up in
        // GetMetadataAsync, which reads only unprefixed names.
        if (string.IsNullOrEmpty(key) || key.StartsWith(Hdf5Native.SystemPrefix))
        {
            throw new ArgumentException($"Invalid metadata key: '{key}'");
        }
        WithObject(path, obj =>
        {
            Hdf5Native.WriteAttribute(obj, key, value);
            return 0;
        });
        return Task.CompletedTask;
    }

    public Task RemoveMetadataAsync(StoragePath path, string key, CancellationToken cancellationToken = default)
    {
        WithObject(path, obj =>
        {
            if (H5A.exists(obj, key) <= 0)
            {
                throw new KeyNotFoundException($"Metadata key '{key}' not found.");
            }
            return H5A.delete(obj, key);
        });
        return Task.CompletedTask;
    }

    public Task SetContentTypeAsync(StoragePath path, ContentType contentType, CancellationToken cancellationToken = default)
    {
        WithObject(path, obj =>
        {
            if (H5I.get_type(obj) != H5I.type_t.DATASET)
            {
                throw new InvalidOperationException($"'{path}' is not a tensor or blob");
            }
            Hdf5Native.WriteAttribute(obj, "__content_type", contentType.ToString());
            return 0;
        });
        return Task.CompletedTask;
    }

    public Task ReshapeAsync(StoragePath path, StorageShape newShape, IProgress<double> progress = null, CancellationToken cancellationToken = default)
    {
        return RewriteAsync(path, info =>
        {
            // Only the element count has to match: 2x6 can become 3x4 (12 elements each), but not
            // 3x5.
            if (newShape.TotalElements != info.Shape.TotalElements)
            {
                throw new ArgumentException($"Cannot reshape {info.Shape} ({info.Shape.TotalElements} elements) to {newShape} ({newShape.TotalElements} elements)");
            }
            return info.With(newShape);
        }, null, progress);
    }

    public Task TransposeAsync(StoragePath path, int[] axisOrder, IProgress<double> progress = null, CancellationToken cancellationToken = default)
    {
        return RewriteAsync(path, info =>
        {
            // Every axis must appear exactly once, so the length must equal the rank and the
            // values must be distinct and below the rank.
            if (axisOrder.Length != info.Shape.Rank || axisOrder.Distinct().Count() != axisOrder.Length || axisOrder.Any(a => a >= info.Shape.Rank))
            {
                throw new ArgumentException($"Axis order [{string.Join(", ", axisOrder)}] is not a permutation of the {info.Shape.Rank} axes of {info.Shape}");
            }
            // New axis i takes old axis axisOrder[i], so shape (2,3,4) with order [2,0,1] becomes
            // (4,2,3).
            return info.With(new StorageShape(axisOrder.Select(a => info.Shape[a]).ToArray()));
        }, axisOrder, progress);
    }

    /// <summary>
    /// Gives a tensor another sample shape. The stored rows keep their flattened elements, so only
    /// the shape attributes change, unless an axis order is given: then every row is permuted in place.
    /// </summary>
    private Task RewriteAsync(StoragePath path, Func<TensorInfo, TensorInfo> newInfo, int[] axisOrder, IProgress<double> progress)
    {
        var entry = GetEntry(path, false);
        if (entry == null || entry.Type != EntryType.Tensor)
        {
            throw new FileNotFoundException($"Tensor not found: '{path}'");
        }
        string name = Name(path);
        long dataset = Hdf5Native.Check(H5D.open(_fileId, name), "H5Dopen " + name);
        try
        {
            var info = TensorInfo.Read(dataset);
            // The callback validates and builds the new info before any data changes.
            var target = newInfo(info);
            if (axisOrder != null)
            {
                // All rows are read raw in the dataset's own file type, permuted in memory as
                // bytes and written back with that same type, so no conversion takes place; the
                // whole tensor is held in memory twice while this runs.
                int count = (int)Extent(dataset)[0];
                byte[] rows = Permute(ReadAll(dataset, count * info.RowBytes), count, info, axisOrder);
                long type = H5D.get_type(dataset);
                var handle = GCHandle.Alloc(rows, GCHandleType.Pinned);
                try
                {
                    Hdf5Native.Check(H5D.write(dataset, type, H5S.ALL, H5S.ALL, H5P.DEFAULT, handle.AddrOfPinnedObject()), "H5Dwrite");
                }
                finally
                {
                    handle.Free();
                    H5T.close(type);
                }
            }
            target.WriteShape(dataset);
        }
        finally
        {
            H5D.close(dataset);
        }
        progress?.Report(1.0);
        return Task.CompletedTask;
    }

    private static byte[] ReadAll(long dataset, int bytes)
    {
        var buffer = new byte[bytes];
        if (bytes == 0)
        {
            return buffer;
        }
        long type = H5D.get_type(dataset);
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            Hdf5Native.Check(H5D.read(dataset, type, H5S.ALL, H5S.ALL, H5P.DEFAULT, handle.AddrOfPinnedObject()), "H5Dread");
        }
        finally
        {
            handle.Free();
            H5T.close(type);
        }
        return buffer;
    }

    /// <summary>Reorders the elements of every row so that new axis i is old axis axisOrder[i].</summary>
    private static byte[] Permute(byte[] rows, int count, TensorInfo info, int[] axisOrder)
    {
        // Time-coded rows start with 16 bytes that are copied unchanged; only the elements after
        // them are permuted.
        int size = info.ElementSize, rank = info.Shape.Rank, n = info.ElementsPerSample;
        int header = info.IsTimeCoded ? 16 : 0;
        int[] oldDims = info.Shape.Dimensions.Select(d => d.Size).ToArray();
        var oldStrides = new int[rank];
        // These are the row-major strides of the old shape, so (2,3,4) gives (12,4,1).
        for (int i = rank - 1, stride = 1; i >= 0; stride *= oldDims[i], i--)
        {
            oldStrides[i] = stride;
        }
        int[] newDims = axisOrder.Select(a => oldDims[a]).ToArray();
        var result = new byte[rows.Length];
        var index = new int[rank];
        for (int row = 0; row < count; row++)
        {
            int rowStart = row * info.RowBytes;
            Buffer.BlockCopy(rows, rowStart, result, rowStart, header);
            Array.Clear(index);
            for (int e = 0; e < n; e++)
            {
                // The index walks the new shape in row-major order, and the source offset sums
                // each new index times the stride of the old axis it came from. With order [2,0,1]
                // and strides (12,4,1), new index (1,0,2) reads old element 1*1 + 0*12 + 2*4 = 9,
                // which is old index (0,2,1).
                int source = 0;
                for (int i = 0; i < rank; i++)
                {
                    source += index[i] * oldStrides[axisOrder[i]];
                }
                Buffer.BlockCopy(rows, rowStart + header + source * size, result, rowStart + header + e * size, size);
                // The index advances like an odometer: the last axis is bumped and carries into
                // earlier axes when it reaches its size. After the last element it wraps to all
                // zeros.
                for (int i = rank - 1; i >= 0 && ++index[i] == newDims[i]; i--)
                {
                    index[i] = 0;
                }
            }
        }
        return result;
    }

    public Task FlushAsync(CancellationToken cancellationToken = default)
    {
        Hdf5Native.Check(H5F.flush(_fileId, H5F.scope_t.GLOBAL), "H5Fflush");
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        // A closed or disposed storage holds 0 here, so a repeated call skips the close.
        if (_fileId > 0)
        {
            H5F.close(_fileId);
            _fileId = 0;
        }
        return ValueTask.CompletedTask;
    }
}
