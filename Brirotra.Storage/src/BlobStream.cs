namespace Brirotra.Storage;

/// <summary>An open blob: a byte stream stored in the file.</summary>
public abstract class BlobStream : Stream
{
    public abstract CompressionOptions Compression { get; }

    /// <summary>Bytes per HDF5 chunk.</summary>
    public abstract int ChunkSize { get; }

    public abstract IReadOnlyDictionary<string, object> Metadata { get; }
}
