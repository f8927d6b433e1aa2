namespace Brirotra.Storage;

/// <summary>What a listing tells about one entry of a storage file.</summary>
public sealed class StorageEntry
{
    /// <summary>
    /// The tensor fields describe tensor entries. lastModified is exposed as ModifiedUtc without
    /// conversion.
    /// </summary>
    public StorageEntry(
        StoragePath path,
        EntryType type,
        long? byteSize,
        DateTime? lastModified,
        StorageShape tensorShape,
        long? tensorCount,
        ImValueType? tensorType,
        double? tensorFrequency,
        bool tensorIsTimeCoded,
        IReadOnlyDictionary<string, object> metadata,
        long? physicalSize = null,
        ContentType contentType = ContentType.Generic)
    {
        Path = path;
        Type = type;
        ByteSize = byteSize;
        ModifiedUtc = lastModified;
        TensorShape = tensorShape;
        TensorCount = tensorCount;
        TensorType = tensorType;
        TensorFrequency = tensorFrequency;
        TensorIsTimeCoded = tensorIsTimeCoded;
        Metadata = metadata;
        PhysicalSize = physicalSize;
        ContentType = contentType;
    }

    public StoragePath Path { get; }

    public string Name => Path.Name;

    public EntryType Type { get; }

    /// <summary>Size of the data uncompressed.</summary>
    public long? ByteSize { get; }

    public DateTime? ModifiedUtc { get; }

    public StorageShape TensorShape { get; }

    public long? TensorCount { get; }

    public ImValueType? TensorType { get; }

    public double? TensorFrequency { get; }

    public bool TensorIsTimeCoded { get; }

    public IReadOnlyDictionary<string, object> Metadata { get; }

    /// <summary>Size of the data as stored in the file.</summary>
    public long? PhysicalSize { get; }

    public ContentType ContentType { get; }
}
