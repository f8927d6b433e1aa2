/*
 * Wraps an HDF5 file opened through HDF.PInvoke, writing string-array attributes and reading
 * numeric datasets into CLR arrays. Open builds an instance from the native file id, which every
 * accessor then passes as the location for native calls. GetKernel relies on GetCliType to choose
 * the array element type, and Close or Dispose releases the file id.
 */
using HDF.PInvoke;
using Drarelix.Viper;
using System.Runtime.InteropServices;
using System.Text;

namespace Drarelix.Units.KerasModel.Hdf5
{
  public partial class Hdf5File : IDisposable
  {
    /// <summary>
    /// Native HDF5 file identifier from H5F.open; Close resets it to 0 so a second Close does
    /// nothing.
    /// </summary>
    private long _fileId;
    private string _filePath;
    private bool disposedValue;
    #region Constructor


    protected Hdf5File(long fileId, string filePath)
    {
      _fileId = fileId;
      _filePath = filePath;
    }

    public static Hdf5File Open(string filePath, bool write = false)
    {
      return new Hdf5File(H5F.open(filePath, write ? H5F.ACC_RDWR : H5F.ACC_RDONLY), filePath);
    }

    #endregion

    /// <summary>
    /// Always throws, reporting this file's path with zero line and column because HDF5 content has
    /// no text position.
    /// </summary>
    public void ThrowParseException(string message)
      => throw new FileParseException(message, _filePath, 0, 0, null);

    /// <summary>
    /// Yields null when the array lookup returns null or an empty array; SingleOrDefault throws if
    /// the attribute holds more than one string.
    /// </summary>
    public string? GetAttributeString(string path, string attributeName)
    {
      var attributes = GetAttributeStringArray(path, attributeName);
      return attributes?.SingleOrDefault();
    }

    /// <summary>
    /// Replaces the attribute outright: any existing one is deleted and recreated as a
    /// one-dimensional array of values.Length variable-length, null-terminated UTF-8 strings.
    /// </summary>
    public void SetAttributeStringArray(string path, string attributeName, params string[] values)
    {
      var attributeId = H5A.open_by_name(_fileId, path, attributeName);

      var stringType = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
      H5T.set_cset(stringType, H5T.cset_t.UTF8);
      H5T.set_strpad(stringType, H5T.str_t.NULLTERM);

      var spaceId = H5S.create_simple(1, [(ulong)values.Length], null);

      if (attributeId != -1)
        H5A.delete_by_name(_fileId, path, attributeName);

      attributeId = H5A.create_by_name(_fileId, path, attributeName, stringType, spaceId);

      // Variable-length strings are written as an array of pointers, so each string's UTF-8 bytes
      // plus a trailing zero are pinned, and so is the pointer array; all pins must hold until
      // H5A.write returns.
      var valueHandles = new GCHandle[values.Length];
      var stringValuesPtr = new IntPtr[values.Length];
      for (var i = 0; i < values.Length; i++)
      {
        valueHandles[i] = GCHandle.Alloc(Encoding.UTF8.GetBytes(values[i] + "\0"), GCHandleType.Pinned);
        stringValuesPtr[i] = valueHandles[i].AddrOfPinnedObject();
      }
      var stringValuesHandle = GCHandle.Alloc(stringValuesPtr, GCHandleType.Pinned);

      H5A.write(attributeId, stringType, stringValuesHandle.AddrOfPinnedObject());

      stringValuesHandle.Free();
      for (var i = 0; i < valueHandles.Length; i++)
        valueHandles[i].Free();

      H5A.close(attributeId);
      H5S.close(spaceId);
      H5T.close(stringType);
    }

    /// <summary>
    /// Returns null when the dataset cannot be opened or its element type has no CLR mapping;
    /// otherwise allocates an array shaped after the dataspace extent, pins it and lets H5D.read
    /// fill it in place.
    /// </summary>
    public Array? GetKernel(string path)
    {
      var datasetId = H5D.open(_fileId, path);
      if (datasetId == -1)
        return null;

      var spaceId = H5D.get_space(datasetId);
      var typeId = H5D.get_type(datasetId);
      var type = GetCliType(typeId);
      if (type == null)
      {
        H5D.close(datasetId);
        H5S.close(spaceId);
        return null;
      }
      var rank = H5S.get_simple_extent_ndims(spaceId);
      var npoints = H5S.get_simple_extent_npoints(spaceId);
      Array data;
      if (rank >= 0 && npoints >= 0)
      {
        var currentDims = new ulong[rank];
        var maxDims = new ulong[rank];
        long status = H5S.get_simple_extent_dims(spaceId, maxDims, currentDims);
        var dims = maxDims.Select(d => Convert.ToInt64(d)).ToArray();
        data = Array.CreateInstance(type, dims);
        if (typeId == H5T.C_S1)
          H5T.set_size(typeId, (IntPtr)2);
        status = H5S.create_simple(rank, maxDims, currentDims);

        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        H5D.read(datasetId, typeId, status, spaceId, 0L, handle.AddrOfPinnedObject());
        handle.Free();
      }
      else
      {
        // A negative rank or point count yields an empty one-dimensional array and no read.
        data = Array.CreateInstance(type, new long[1]);
      }


      H5D.close(datasetId);
      H5S.close(spaceId);

      return data;
    }

    #region Close

    public void Close()
    {
      if (_fileId != 0)
      {
        H5F.close(_fileId);
        _fileId = 0;
      }
    }

    #endregion

    #region CLI Type

    /// <summary>
    /// Maps integer and float types by byte size alone, ignoring sign: a 2-byte integer gives
    /// short, an 8-byte float gives double. The other listed classes give null, and any other
    /// integer or float size throws.
    /// </summary>
    private static Type? GetCliType(long typeId)
    {
      var h5Class = H5T.get_class(typeId);
      var size = (int)H5T.get_size(typeId);

      switch (h5Class)
      {
        case H5T.class_t.INTEGER:
          if (size == 1)
            return typeof(byte);
          if (size == 2)
            return typeof(short);
          if (size == 4)
            return typeof(int);
          if (size == 8)
            return typeof(long);
          break;
        case H5T.class_t.FLOAT:
          if (size == 4)
            return typeof(float);
          if (size == 8)
            return typeof(double);
          break;
        case H5T.class_t.NO_CLASS:
        case H5T.class_t.TIME:
        case H5T.class_t.STRING:
        case H5T.class_t.BITFIELD:
        case H5T.class_t.OPAQUE:
        case H5T.class_t.COMPOUND:
        case H5T.class_t.REFERENCE:
        case H5T.class_t.ENUM:
        case H5T.class_t.VLEN:
        case H5T.class_t.ARRAY:
        case H5T.class_t.NCLASSES:
          return null;
      }

      throw new ArgumentOutOfRangeException();
    }
    #endregion

    #region Dispose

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
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }

}
