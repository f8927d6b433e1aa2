/*
 * Exposes one HDF5 byte dataset as a seekable .NET Stream. The constructor reads the dataset's
 * current extent as the length, system attributes for compression and chunk size, and the other
 * attributes as metadata. Read and Write clamp or grow against _length and then move bytes through
 * Transfer, which maps the stream position onto a hyperslab of the dataset. The stream owns the
 * dataset id and closes it on the first dispose.
 */
using System.Runtime.InteropServices;
using HDF.PInvoke;

namespace Brirotra.Storage.Hdf5;

/// <summary>A blob: a one-dimensional, growing byte dataset. Writes go to the position and extend it.</summary>
internal sealed class Hdf5BlobStream : BlobStream
{
    private readonly long _datasetId;
    private readonly bool _writable;
    private long _length;
    private long _position;
    private bool _disposed;

    public Hdf5BlobStream(long datasetId, bool writable)
    {
        _datasetId = datasetId;
        _writable = writable;
        // The dataspace id is only needed to read the extent and is closed right away; its single
        // dimension is the blob length in bytes.
        long space = H5D.get_space(datasetId);
        var dims = new ulong[1];
        H5S.get_simple_extent_dims(space, dims, null);
        H5S.close(space);
        _length = (long)dims[0];
        var system = Hdf5Native.ReadAttributes(datasetId, system: true);
        // Missing system attributes give None at level 0; a stored compression name that the enum
        // does not know makes Enum.Parse throw.
        Compression = new CompressionOptions(
            Enum.Parse<CompressionType>(system.TryGetValue("__compression", out var c) ? (string)c : "None"),
            system.TryGetValue("__compression_level", out var l) ? (int)l : 0);
        // A blob without a chunk attribute reports a chunk size of 0.
        ChunkSize = system.TryGetValue("__chunk", out var chunk) ? (int)chunk : 0;
        Metadata = Hdf5Native.ReadAttributes(datasetId, system: false);
    }

    public override CompressionOptions Compression { get; }
    public override int ChunkSize { get; }
    public override IReadOnlyDictionary<string, object> Metadata { get; }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => _writable;
    public override long Length => _length;

    public override long Position
    {
        get => _position;
        set => _position = value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // The read is clamped to the bytes left: with length 10, position 8 and count 5, n is 2. A
        // position at or past the end gives 0, which means end of stream.
        int n = (int)Math.Min(count, Math.Max(0, _length - _position));
        if (n == 0)
        {
            return 0;
        }
        Transfer(buffer, offset, n, write: false);
        _position += n;
        return n;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (!_writable)
        {
            throw new NotSupportedException("Blob is open for reading only");
        }
        if (count == 0)
        {
            return;
        }
        // The dataset is grown before writing because the hyperslab selected in Transfer must lie
        // inside the extent. With length 10, position 8 and count 5, the extent becomes 13.
        if (_position + count > _length)
        {
            _length = _position + count;
            Hdf5Native.Check(H5D.set_extent(_datasetId, [(ulong)_length]), "H5Dset_extent");
        }
        Transfer(buffer, offset, count, write: true);
        _position += count;
    }

    private void Transfer(byte[] buffer, int offset, int count, bool write)
    {
        long fileSpace = H5D.get_space(_datasetId);
        long memSpace = H5S.create_simple(1, [(ulong)count], null);
        // The buffer is pinned so the native read or write gets a fixed address, and offset is
        // added to that address to start at the caller's slice.
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            // The file selection is count bytes starting at _position, matching the count-byte
            // memory space created above.
            H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, [(ulong)_position], null, [(ulong)count], null);
            IntPtr data = handle.AddrOfPinnedObject() + offset;
            Hdf5Native.Check(write
                ? H5D.write(_datasetId, H5T.NATIVE_UCHAR, memSpace, fileSpace, H5P.DEFAULT, data)
                : H5D.read(_datasetId, H5T.NATIVE_UCHAR, memSpace, fileSpace, H5P.DEFAULT, data), write ? "H5Dwrite" : "H5Dread");
        }
        finally
        {
            handle.Free();
            H5S.close(memSpace);
            H5S.close(fileSpace);
        }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        _position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => _position + offset,
            _ => _length + offset
        };
        return _position;
    }

    public override void SetLength(long value)
    {
        // SetLength changes the extent but leaves _position as it is, so the position can end up
        // beyond the new length.
        _length = value;
        Hdf5Native.Check(H5D.set_extent(_datasetId, [(ulong)value]), "H5Dset_extent");
    }

    /// <summary>
    /// Nothing is buffered here, since each Write goes straight to H5Dwrite.
    /// </summary>
    public override void Flush()
    {
    }

    protected override void Dispose(bool disposing)
    {
        // Readers such as StreamReader dispose the stream too, so a second call does nothing.
        if (disposing && !_disposed)
        {
            // The flag is set before the close, so a repeated dispose never closes the dataset id
            // twice.
            _disposed = true;
            H5D.close(_datasetId);
        }
        base.Dispose(disposing);
    }
}
