/*
 * Reads a string attribute through the HDF5 C library. It opens the object and the attribute, then
 * reads every element into a pinned managed buffer, using variable-length or fixed-length decoding
 * depending on the attribute's type.
 */
using HDF.PInvoke;
using System.Runtime.InteropServices;
using System.Text;

namespace Drarelix.Units.KerasModel.Hdf5
{
  public partial class Hdf5File
  {
    /// <summary>
    /// Reads a string attribute of the object at path, stored as variable or fixed length
    /// strings. Returns null when the object or the attribute is missing.
    /// </summary>
    public string[]? GetAttributeStringArray(string path, string attributeName)
    {
      // A negative id means the object could not be opened, so a missing path gives null.
      var objectId = H5O.open(_fileId, path);
      if (objectId < 0)
        return null;

      try
      {
        if (H5A.exists(objectId, attributeName) <= 0)
          return null;

        var attributeId = H5A.open(objectId, attributeName);
        var typeId = H5A.get_type(attributeId);
        var spaceId = H5A.get_space(attributeId);
        // A count below 1 is raised to 1, so one element is always read.
        var count = (int)Math.Max(1, H5S.get_simple_extent_npoints(spaceId));
        string[] result;
        if (H5T.is_variable_str(typeId) > 0)
        {
          var pointers = new IntPtr[count];
          var handle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
          H5A.read(attributeId, typeId, handle.AddrOfPinnedObject());
          // The pointers now point to strings the library allocated; each one is decoded and then
          // released with H5.free_memory.
          handle.Free();
          result = pointers.Select(x => Marshal.PtrToStringUTF8(x)!).ToArray();
          foreach (var pointer in pointers)
            H5.free_memory(pointer);
        }
        else
        {
          var size = (int)H5T.get_size(typeId);
          var bytes = new byte[size * count];
          var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
          H5A.read(attributeId, typeId, handle.AddrOfPinnedObject());
          handle.Free();
          // Each element is size bytes wide, and trailing NULs or spaces are trimmed: with size 8,
          // "dense" followed by three NULs gives "dense".
          result = Enumerable.Range(0, count).Select(i => Encoding.UTF8.GetString(bytes, i * size, size).TrimEnd('\0', ' ')).ToArray();
        }

        H5S.close(spaceId);
        H5T.close(typeId);
        H5A.close(attributeId);
        return result;
      }
      finally
      {
        H5O.close(objectId);
      }
    }
  }
}
