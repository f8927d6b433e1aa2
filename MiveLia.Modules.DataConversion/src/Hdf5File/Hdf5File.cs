/*
 * Wraps a native HDF5 file id through HDF.PInvoke to store byte arrays as compressed
 * one-dimensional datasets and read them back. Create truncates or makes the file, and Open opens
 * it read-only; both throw when the native call returns a negative id. AddDataSetFromFile creates
 * a "data" group on its first call, keeps that group's id for later calls, and puts each dataset
 * inside it. Close releases the group and then the file. Managed arrays are pinned with GCHandle
 * while each native read or write runs.
 */
using HDF.PInvoke;
using System.IO;
using System.Runtime.InteropServices;

namespace MiveLia.Modules.DataConversion.Hdf5File;

class Hdf5File : IDisposable
{
    private readonly string _fileName;
    /// <summary>
    /// Native file id. Close sets it to 0 so that a second Close skips it.
    /// </summary>
    private long _fileId;
    /// <summary>
    /// Id of the "data" group. It is null until the first dataset is added and becomes null again
    /// after Close.
    /// </summary>
    private long? _groupId;

    private bool disposedValue;

    private Hdf5File(long fileId, string fileName)
    {
        _fileName = fileName;
        _fileId = fileId;
    }

    public static Hdf5File Create(string fileName)
    {
        var id = H5F.create(fileName, H5F.ACC_TRUNC, H5P.DEFAULT, H5P.DEFAULT);
        if (id < 0)
        {
            throw new Exception($"Failed to create file {fileName}.");
        }

        return new Hdf5File(id, fileName);
    }

    public static Hdf5File Open(string fileName)
    {
        var id = H5F.open(fileName, 0, H5P.DEFAULT);
        if (id < 0)
        {
            throw new Exception($"Failed to create file {fileName}.");
        }

        return new Hdf5File(id, fileName);
    }

    public byte[] ReadDataSet(string dataSetPath)
    {
        var dataSet = H5D.open(_fileId, dataSetPath);
        if (dataSet < 0)
        {
            throw new Exception($"Failed to open data set {dataSetPath}");
        }

        var dataSpace = H5D.get_space(dataSet);
        // Both dims arrays have one element, so the dataset is read as rank one, and its first
        // extent is the byte count.
        var dims = new ulong[] { 0 };
        var maxdims = new ulong[] { 0 };
        H5S.get_simple_extent_dims(dataSpace, dims, maxdims);

        var data = new byte[dims[0]];

        // Pinning stops the GC from moving the array while the native read writes into it through
        // ptr.
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        var ptr = handle.AddrOfPinnedObject();

        H5D.read(dataSet, H5T.NATIVE_UCHAR, H5S.ALL, H5S.ALL, H5P.DEFAULT, ptr);
        handle.Free();

        H5D.close(dataSet);
        H5S.close(dataSpace);

        return data;
    }

    public string AddDataSetFromFile(byte[] data, int minChunkSize, string dataFileName, Dictionary<string, object>? attributes = null)
    {
        if(_groupId is null)
        {
            _groupId = CreateGroup();
        }

        int dataSize = data.Length;
        var dataSpaceId = CreateDataSpace(dataSize);
        var propId = CreatePropertyList();
        // The chunk length is the smaller of the requested chunk and the data length. For example,
        // 4096 and 1000 bytes give a 1000-byte chunk, so a chunk never exceeds the dataset.
        var chunkSize = (ulong)int.Min(minChunkSize, dataSize);
        SetChunkSize(propId, chunkSize);
        // HDF5 deflate compression needs chunked storage, which the previous step sets up.
        SetDeflate(propId);
        var dataId = CreateDataSet(_groupId.Value, dataSpaceId, propId, dataFileName);

        WriteData(data, dataId);

        if(attributes is not null)
        {
            foreach (var (attrName, value) in attributes)
            {
                WriteAttribute(dataId, attrName, value);
            }
        }

        H5D.close(dataId);
        H5S.close(dataSpaceId);
        H5P.close(propId);
        // The path is the fixed group name from CreateGroup plus the dataset name. For example,
        // "img1" gives "/data/img1".
        return $"/data/{dataFileName}";
    }

    private static void WriteAttribute(long datasetId, string attrName, object value)
    {
        var attrSpace = H5S.create(H5S.class_t.SCALAR);
        // Each attribute is a scalar stored as a native int, whatever the runtime type of value.
        var attrId = H5A.create(datasetId, attrName, H5T.NATIVE_INT, attrSpace);

        var handle = GCHandle.Alloc(value, GCHandleType.Pinned);
        var pValue = handle.AddrOfPinnedObject();

        // The handle is freed on both the failure path and the success path.
        if (H5A.write(attrId, H5T.NATIVE_INT, pValue) < 0)
        {
            handle.Free();
            throw new Exception($"Failed to write attribute {attrName}.");
        }

        handle.Free();
        H5A.close(attrId);
        H5S.close(attrSpace);
    }

    private void WriteData(byte[] data, long dataSetId)
    {
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        var pData = handle.AddrOfPinnedObject();
        // H5S.ALL is used for both memory and file spaces, so the whole array is written in one
        // call and its length must match the data space built from it.
        if (H5D.write(dataSetId, H5T.NATIVE_UCHAR, H5S.ALL, H5S.ALL, H5P.DEFAULT, pData) < 0)
        {
            handle.Free();
            throw new Exception($"Unable to write image data to dataset.");
        }
        handle.Free();
    }

    private long CreateGroup()
    {
        // The fixed name "data" matches the prefix that AddDataSetFromFile returns. H5G.create
        // fails, and this method throws, if the file already holds that group.
        var id = H5G.create(_fileId, "data", H5P.DEFAULT);
        if (id < 0)
        {
            throw new Exception($"Failed to create HDF5 group.");
        }

        return id;
    }

    private long CreateDataSet(long groupId, long dataSpaceId, long propId, string dataFileName)
    {
        // The element type is unsigned char, matching the NATIVE_UCHAR used in WriteData and
        // ReadDataSet.
        var dataSetId = H5D.create(groupId, dataFileName, H5T.NATIVE_UCHAR, dataSpaceId, H5P.DEFAULT, propId);
        if (dataSetId < 0)
        {
            throw new Exception($"Unable to create dataset for data file: {Path.GetFileName(dataFileName)}");
        }

        return dataSetId;
    }

    private void SetDeflate(long propId, int level = 9)
    {
        if (H5P.set_deflate(propId, 9) < 0)
        {
            throw new Exception($"Unable to set compression.");
        }
    }

    private void SetChunkSize(long propId, ulong chunkSize)
    {
        // The one-element array gives a rank-one chunk shape, matching the rank-one data space.
        ulong[] dims = [chunkSize];
        if (H5P.set_chunk(propId, 1, dims) < 0)
        {
            throw new Exception($"Unable to set chunking.");
        }
    }

    private long CreatePropertyList()
    {
        var propId = H5P.create(H5P.DATASET_CREATE);
        if (propId < 0)
        {
            throw new Exception($"Unable to create property list for data set.");
        }

        return propId;
    }

    private long CreateDataSpace(long dataSize)
    {
        // Null max dims make the maximum equal to the current size, so the dataset cannot grow
        // later.
        var dataSpaceId = H5S.create_simple(1, [(ulong)dataSize], null);
        if (dataSpaceId < 0)
        {
            throw new Exception($"Unable to create data space for data.");
        }

        return dataSpaceId;
    }

    public void Close()
    {
        // The group is closed before the file. Zero and null ids are skipped, so Close can run
        // more than once.
        if (_groupId is not null && _groupId != 0L)
        {
            H5G.close(_groupId.Value);
            _groupId = null;
        }

        if (_fileId != 0L)
        {
            H5F.close(_fileId);
            _fileId = 0L;
        }
    }

    /// <summary>
    /// Only the disposing path calls Close. The finalizer path only marks the object disposed, so
    /// native ids are released only through Dispose or Close.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Close();
            }

            disposedValue = true;
        }
    }

    ~Hdf5File()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
