/*
 * Exposes one HDF5 dataset as a stream of tensor samples, one sample per row of its first
 * dimension. The constructor reads the row count once into _count, and appends advance it from
 * then on. Reads and writes both select rows through Hyperslab and move raw bytes through a pinned
 * buffer, which Decode and Encode turn into E[] arrays or TimeCoded records. DisposeAsync closes
 * the dataset and type handles the stream holds.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HDF.PInvoke;

namespace Brirotra.Storage.Hdf5;

/// <summary>A tensor dataset of an open HDF5 file; T is E[] or TimeCoded&lt;E[]&gt;.</summary>
internal sealed class Hdf5TensorStream<T> : TensorStream<T>
{
    /// <summary>
    /// Rows read per native call in GetSliceAsync; e.g. a slice of 2500 rows takes three reads of
    /// 1024, 1024 and 452.
    /// </summary>
    private const int SliceBatch = 1024;

    private readonly long _datasetId;
    private readonly TensorInfo _info;
    private readonly TensorStreamMode _mode;
    private readonly Type _elementType;
    /// <summary>
    /// The dataset's own element or record type, used as the memory type in every read and write,
    /// so the byte buffers hold exactly the file's row layout.
    /// </summary>
    private readonly long _memType;
    /// <summary>
    /// Row count; starts from the dataset's first extent and grows only in WriteRows.
    /// </summary>
    private int _count;
    private bool _disposed;

    public Hdf5TensorStream(long datasetId, TensorInfo info, TensorStreamMode mode)
    {
        _datasetId = datasetId;
        _info = info;
        _mode = mode;
        // A time-coded T is TimeCoded<E[]>, so E is the element type of its first generic
        // argument; a plain T is E[] itself. Decode creates arrays of this type.
        _elementType = info.IsTimeCoded ? typeof(T).GetGenericArguments()[0].GetElementType() : typeof(T).GetElementType();
        _memType = H5D.get_type(datasetId);
        long space = H5D.get_space(datasetId);
        var dims = new ulong[H5S.get_simple_extent_ndims(space)];
        H5S.get_simple_extent_dims(space, dims, null);
        H5S.close(space);
        // The first dimension counts samples; any further one holds a flattened sample.
        _count = (int)dims[0];
        Metadata = Hdf5Native.ReadAttributes(datasetId, system: false);
    }

    public override StorageShape StorageShape => _info.Shape;
    public override int Count => _count;
    public override ImValueType Type => _info.Type;
    public override TensorStreamMode Mode => _mode;
    public override bool IsTimeCoded => _info.IsTimeCoded;
    public override int? Shifted => _info.Shifted;
    public override double? Scale => _info.Scale;
    public override long? Offset => _info.Offset;
    public override double? Frequency => _info.Frequency;
    public override CompressionOptions Compression => _info.Compression;
    public override int ChunkSize => _info.ChunkSize;
    public override IReadOnlyDictionary<string, object> Metadata { get; }

    public override Task<T> GetAsync(int index, CancellationToken cancellationToken = default)
    {
        if (index < 0 || index >= _count)
        {
            throw new ArgumentOutOfRangeException(nameof(index), $"Index {index} outside [0, {_count})");
        }
        return Task.FromResult(Decode(ReadRows(index, 1), 0));
    }

    public override async IAsyncEnumerable<T> GetSliceAsync(int start, int count, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (start < 0 || count < 0 || start + count > _count)
        {
            throw new ArgumentOutOfRangeException(nameof(start), $"Slice [{start}, {start + count}) outside [0, {_count})");
        }
        // Each batch is one native read decoded row by row, so the raw buffer never exceeds
        // SliceBatch rows; cancellation is checked only between batches.
        for (int done = 0; done < count; done += SliceBatch)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int n = Math.Min(SliceBatch, count - done);
            byte[] rows = ReadRows(start + done, n);
            for (int i = 0; i < n; i++)
            {
                yield return Decode(rows, i);
            }
            await Task.Yield();
        }
    }

    public override Task AppendAsync(T sample, CancellationToken cancellationToken = default)
    {
        WriteRows([sample]);
        return Task.CompletedTask;
    }

    public override async Task AppendManyAsync(IAsyncEnumerable<T> samples, CancellationToken cancellationToken = default)
    {
        var batch = new List<T>();
        // All samples are gathered before anything is written, so a cancellation or failure while
        // enumerating leaves the dataset unchanged.
        await foreach (var sample in samples.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            batch.Add(sample);
        }
        WriteRows(batch);
    }

    public override Task UpdateShapeAsync(StorageShape shape, CancellationToken cancellationToken = default)
    {
        // Only names and labels may change: the rank and every dimension size must match, so
        // ElementsPerSample and the stored rows stay valid. [2:a, 3:b] may become [2:x, 3:y] but
        // not [3, 2].
        if (shape.Rank != _info.Shape.Rank || Enumerable.Range(0, shape.Rank).Any(i => shape[i].Size != _info.Shape[i].Size))
        {
            throw new ArgumentException($"Shape {shape} differs in size from {_info.Shape}; use reshape");
        }
        _info.Shape = shape;
        _info.WriteShape(_datasetId);
        return Task.CompletedTask;
    }

    public override ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return ValueTask.CompletedTask;
        }
        _disposed = true;
        H5T.close(_memType);
        H5D.close(_datasetId);
        return ValueTask.CompletedTask;
    }

    /// <summary>Reads rows [start, start + n) as raw bytes of the dataset's own type.</summary>
    private byte[] ReadRows(int start, int n)
    {
        // One buffer for all n rows; e.g. 3 time-coded rows of 6 Float32 values need 3 * (6 * 4 +
        // 16) = 120 bytes.
        var buffer = new byte[n * _info.RowBytes];
        ulong[] fileStart, fileCount;
        // The file selection and the memory space share the same counts, so the buffer is filled
        // densely, row after row.
        Hyperslab(start, n, out fileStart, out fileCount);
        long fileSpace = H5D.get_space(_datasetId);
        long memSpace = H5S.create_simple(fileCount.Length, fileCount, null);
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, fileStart, null, fileCount, null);
            Hdf5Native.Check(H5D.read(_datasetId, _memType, memSpace, fileSpace, H5P.DEFAULT, handle.AddrOfPinnedObject()), "H5Dread");
        }
        finally
        {
            handle.Free();
            H5S.close(memSpace);
            H5S.close(fileSpace);
        }
        return buffer;
    }

    private void WriteRows(IReadOnlyList<T> samples)
    {
        if ((_mode & TensorStreamMode.Write) == 0)
        {
            throw new InvalidOperationException("Tensor is open for reading only");
        }
        if (samples.Count == 0)
        {
            return;
        }
        int rowBytes = _info.RowBytes;
        // Every sample is encoded before the dataset is extended, so a sample of the wrong size
        // throws while the file is still unchanged.
        var buffer = new byte[samples.Count * rowBytes];
        for (int i = 0; i < samples.Count; i++)
        {
            Encode(samples[i], buffer, i * rowBytes);
        }
        Hyperslab(_count, samples.Count, out var fileStart, out var fileCount);
        var extent = (ulong[])fileCount.Clone();
        // The extent keeps the per-row dims of the slab and raises the first to the new total;
        // e.g. 5 rows plus 3 appended gives 8, with the slab starting at row 5.
        extent[0] = (ulong)(_count + samples.Count);
        Hdf5Native.Check(H5D.set_extent(_datasetId, extent), "H5Dset_extent");
        long fileSpace = H5D.get_space(_datasetId);
        long memSpace = H5S.create_simple(fileCount.Length, fileCount, null);
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, fileStart, null, fileCount, null);
            Hdf5Native.Check(H5D.write(_datasetId, _memType, memSpace, fileSpace, H5P.DEFAULT, handle.AddrOfPinnedObject()), "H5Dwrite");
        }
        finally
        {
            handle.Free();
            H5S.close(memSpace);
            H5S.close(fileSpace);
        }
        _count += samples.Count;
    }

    private void Hyperslab(int start, int n, out ulong[] fileStart, out ulong[] fileCount)
    {
        // A time-coded dataset has rank 1, each record holding a whole sample, so only the row
        // axis is selected.
        ulong[] sampleDims = _info.IsTimeCoded ? [] : _info.SampleDims;
        fileStart = new ulong[1 + sampleDims.Length];
        fileStart[0] = (ulong)start;
        // E.g. start 10 and n 3 with 6 elements per sample give start [10, 0] and count [3, 6];
        // time-coded they give [10] and [3].
        fileCount = [(ulong)n, .. sampleDims];
    }

    private T Decode(byte[] rows, int row)
    {
        int offset = row * _info.RowBytes;
        var values = Array.CreateInstance(_elementType, _info.ElementsPerSample);
        if (!_info.IsTimeCoded)
        {
            Buffer.BlockCopy(rows, offset, values, 0, _info.RowBytes);
            return (T)(object)values;
        }
        // A time-coded row is begin (8 bytes), duration (8 bytes), then the values, the layout
        // built by TensorInfo.CreateFileType.
        Buffer.BlockCopy(rows, offset + 16, values, 0, _info.RowBytes - 16);
        return (T)Activator.CreateInstance(typeof(T), BitConverter.ToDouble(rows, offset), BitConverter.ToDouble(rows, offset + 8), values);
    }

    private void Encode(T sample, byte[] buffer, int offset)
    {
        Array values;
        if (sample is Array array)
        {
            values = array;
        }
        else
        {
            dynamic timed = sample;
            BitConverter.TryWriteBytes(buffer.AsSpan(offset), (double)timed.Begin);
            BitConverter.TryWriteBytes(buffer.AsSpan(offset + 8), (double)timed.Duration);
            values = (Array)timed.Value;
            offset += 16;
        }
        if (values.Length != _info.ElementsPerSample)
        {
            throw new ArgumentException($"Sample has {values.Length} values but the tensor shape {_info.Shape} needs {_info.ElementsPerSample}");
        }
        // Copies ElementsPerSample * ElementSize bytes, so the array's element width must match
        // the tensor's; e.g. 6 Int16 values fill 12 bytes.
        Buffer.BlockCopy(values, 0, buffer, offset, _info.ElementsPerSample * _info.ElementSize);
    }
}
