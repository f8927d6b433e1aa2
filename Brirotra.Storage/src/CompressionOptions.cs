namespace Brirotra.Storage;

/// <summary>Compression of a dataset; HDF5 here applies Deflate only, other types are stored uncompressed.</summary>
public sealed record CompressionOptions(CompressionType Type, int Level = 6)
{
    public static CompressionOptions None { get; } = new(CompressionType.None, 0);
}
