/*
 * Holds a tensor's settings, builds its HDF5 element type and moves the settings to and from the
 * dataset's "__" attributes. Write stores every setting, WriteShape rewrites only the shape
 * attributes, and Read rebuilds an instance, filling in defaults for missing attributes. RowBytes
 * and SampleDims give the row layout that CreateFileType and the stream's reads and writes share.
 */
using HDF.PInvoke;

namespace Brirotra.Storage.Hdf5;

/// <summary>
/// The settings of a tensor dataset, kept in its "__" attributes. A plain tensor is a dataset of
/// [count, elements per sample]; a time-coded one is a rank-1 dataset of records {begin, duration,
/// value[elements per sample]}. The sample shape itself is the attribute "__shape", so a reshape
/// changes only that.
/// </summary>
internal sealed class TensorInfo
{
    public ImValueType Type;
    public StorageShape Shape;
    public bool IsTimeCoded;
    public double? Frequency;
    public int? Shifted;
    public double? Scale;
    public long? Offset;
    public CompressionOptions Compression = CompressionOptions.None;
    public ContentType ContentType;
    public int ChunkSize;

    public Type ElementType => Type.GetDotNetType();

    /// <summary>
    /// Unmanaged size of one element; e.g. 4 for Float32 and 2 for Q15, which is read as short.
    /// </summary>
    public int ElementSize => System.Runtime.InteropServices.Marshal.SizeOf(ElementType);

    /// <summary>
    /// Product of all shape sizes, e.g. 6 for a [2, 3] sample; it must fit in an int.
    /// </summary>
    public int ElementsPerSample => (int)Shape.TotalElements;

    /// <summary>Bytes of one sample in memory and in the file.</summary>
    public int RowBytes => ElementsPerSample * ElementSize + (IsTimeCoded ? 16 : 0);

    /// <summary>The stored dimensions of one sample: its elements, flattened.</summary>
    public ulong[] SampleDims => [(ulong)ElementsPerSample];

    /// <summary>The HDF5 type of one stored element (the caller closes it when time-coded).</summary>
    public long CreateFileType()
    {
        long native = Hdf5Native.NativeType(ElementType);
        if (!IsTimeCoded)
        {
            return native;
        }
        // The record is RowBytes long so its fields sit where Decode and Encode expect them: begin
        // at 0, duration at 8, values at 16. E.g. 6 Float32 values make a 40-byte record.
        long record = H5T.create(H5T.class_t.COMPOUND, new IntPtr(RowBytes));
        long array = H5T.array_create(native, 1, SampleDims);
        H5T.insert(record, "begin", IntPtr.Zero, H5T.NATIVE_DOUBLE);
        H5T.insert(record, "duration", new IntPtr(8), H5T.NATIVE_DOUBLE);
        H5T.insert(record, "value", new IntPtr(16), array);
        // The array type is not needed once it is inserted into the record.
        H5T.close(array);
        return record;
    }

    public void Write(long datasetId)
    {
        Hdf5Native.WriteAttribute(datasetId, "__kind", "tensor");
        Hdf5Native.WriteAttribute(datasetId, "__type", Type.ToString());
        Hdf5Native.WriteAttribute(datasetId, "__timecoded", IsTimeCoded);
        Hdf5Native.WriteAttribute(datasetId, "__content_type", ContentType.ToString());
        Hdf5Native.WriteAttribute(datasetId, "__compression", Compression.Type.ToString());
        Hdf5Native.WriteAttribute(datasetId, "__compression_level", Compression.Level);
        Hdf5Native.WriteAttribute(datasetId, "__chunk", ChunkSize);
        // Optional settings are written only when set, so Read finds them absent and returns null
        // for them.
        if (Frequency.HasValue) Hdf5Native.WriteAttribute(datasetId, "__frequency", Frequency.Value);
        if (Shifted.HasValue) Hdf5Native.WriteAttribute(datasetId, "__shifted", Shifted.Value);
        if (Scale.HasValue) Hdf5Native.WriteAttribute(datasetId, "__scale", Scale.Value);
        if (Offset.HasValue) Hdf5Native.WriteAttribute(datasetId, "__offset", Offset.Value);
        WriteShape(datasetId);
    }

    public void WriteShape(long datasetId)
    {
        // Sizes and names are stored as parallel arrays indexed by axis.
        Hdf5Native.WriteAttribute(datasetId, "__shape", Shape.Dimensions.Select(d => d.Size).ToArray());
        Hdf5Native.WriteAttribute(datasetId, "__dim_names", Shape.Dimensions.Select(d => d.Name).ToArray());
        for (int i = 0; i < Shape.Rank; i++)
        {
            string name = $"__dim_labels_{i}";
            // An axis without labels loses any label attribute left by an earlier shape, so Read
            // attaches no stale labels.
            if (Shape[i].Labels != null)
            {
                Hdf5Native.WriteAttribute(datasetId, name, Shape[i].Labels.ToArray());
            }
            else if (H5A.exists(datasetId, name) > 0)
            {
                H5A.delete(datasetId, name);
            }
        }
    }

    public static TensorInfo Read(long datasetId)
    {
        var a = Hdf5Native.ReadAttributes(datasetId, system: true);
        object Get(string key) => a.TryGetValue(key, out var v) ? v : null;
        // A missing shape gives rank 0, and missing names become empty strings.
        int[] sizes = Get("__shape") as int[] ?? [];
        string[] names = Get("__dim_names") as string[];
        var dims = sizes.Select((size, i) => new StorageDimension(size, names != null && i < names.Length ? names[i] : "",
            Get($"__dim_labels_{i}") as string[])).ToArray();
        // Missing attributes fall back to Float32, not time-coded, no compression, Generic content
        // and chunk size 1; the offset is accepted as either long or int.
        return new TensorInfo
        {
            Type = Enum.Parse<ImValueType>((string)Get("__type") ?? "Float32"),
            Shape = new StorageShape(dims),
            IsTimeCoded = Get("__timecoded") is true,
            Frequency = Get("__frequency") as double?,
            Shifted = Get("__shifted") as int?,
            Scale = Get("__scale") as double?,
            Offset = Get("__offset") switch { long l => l, int i => i, _ => null },
            Compression = new CompressionOptions(Enum.Parse<CompressionType>((string)Get("__compression") ?? "None"), Get("__compression_level") as int? ?? 0),
            ContentType = Enum.TryParse<ContentType>((string)Get("__content_type"), out var c) ? c : ContentType.Generic,
            ChunkSize = Get("__chunk") as int? ?? 1,
        };
    }

    public TensorInfo With(StorageShape shape)
    {
        // A shallow copy: only Shape is replaced, and reference-typed fields such as Compression
        // stay shared with the original.
        var copy = (TensorInfo)MemberwiseClone();
        copy.Shape = shape;
        return copy;
    }
}
