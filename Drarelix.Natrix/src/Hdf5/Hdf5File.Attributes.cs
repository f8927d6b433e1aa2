/*
 * Reads a string attribute into managed strings, handling both variable-length strings, which
 * arrive as native pointers, and fixed-length strings, which arrive as one packed byte buffer. The
 * object handle is closed in the finally block on every path out.
 */
using HDF.PInvoke;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Drarelix.Natrix.Hdf5
{
    public partial class Hdf5File
    {
        /// <summary>
        /// Reads a string attribute of the object at path, stored as variable or fixed length
        /// strings. Returns null when the object or the attribute is missing.
        /// </summary>
        public string[] GetAttributeStringArray(string path, string attributeName)
        {
            long oid = H5O.open(_fileId, path);
            if (oid < 0)
            {
                return null;
            }

            try
            {
                if (H5A.exists(oid, attributeName) <= 0)
                {
                    // The early return still reaches the finally block, which closes the object
                    // handle.
                    return null;
                }

                long aid = H5A.open(oid, attributeName);
                long type = H5A.get_type(aid);
                long space = H5A.get_space(aid);
                // Count is at least 1, so a point count of zero or less still reads one string.
                int count = (int)Math.Max(1, H5S.get_simple_extent_npoints(space));
                string[] result;
                if (H5T.is_variable_str(type) > 0)
                {
                    var pointers = new IntPtr[count];
                    // The array is pinned so the native read can write to a fixed address.
                    GCHandle handle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
                    H5A.read(aid, type, handle.AddrOfPinnedObject());
                    handle.Free();
                    result = pointers.Select(x => Marshal.PtrToStringUTF8(x)).ToArray();
                    foreach (var pointer in pointers)
                    {
                        // The strings are copied into managed memory first, then each buffer the
                        // library allocated is released.
                        H5.free_memory(pointer);
                    }
                }
                else
                {
                    int size = (int)H5T.get_size(type);
                    var bytes = new byte[size * count];
                    GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    H5A.read(aid, type, handle.AddrOfPinnedObject());
                    handle.Free();
                    // Every element takes size bytes, e.g. size 8 and count 2 read offsets 0 and
                    // 8; padding nulls and spaces are trimmed.
                    result = Enumerable.Range(0, count).Select(i => Encoding.UTF8.GetString(bytes, i * size, size).TrimEnd('\0', ' ')).ToArray();
                }

                H5S.close(space);
                H5T.close(type);
                H5A.close(aid);
                return result;
            }
            finally
            {
                H5O.close(oid);
            }
        }
    }
}
