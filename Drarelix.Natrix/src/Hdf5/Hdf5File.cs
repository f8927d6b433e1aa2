/*
 * Wraps a native HDF5 file id so the rest of the program can read and write string attributes and
 * read numeric data sets into managed arrays. The id opened by Open is the one state the methods
 * share: the attribute and data set calls pass it to the HDF.PInvoke functions, and Close sets it
 * to 0. Managed buffers are pinned with GCHandle so native reads and writes can use their
 * addresses, and the handles are freed after the call. Dispose closes the file, but the finalizer
 * does not.
 */
using HDF.PInvoke;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Drarelix.Natrix.Hdf5
{
    public partial class Hdf5File : IDisposable
    {
        /// <summary>
        /// Native file id. Close sets it to 0 and checks for 0, so a second Close does nothing.
        /// </summary>
        private long _fileId;
        /// <summary>
        /// Used only to name the file in parse exceptions.
        /// </summary>
        private string _filePath;

        protected Hdf5File(long fileId, string filePath)
        {
            _fileId = fileId;
            _filePath = filePath;
        }

        public static Hdf5File Open(string filePath, bool write = false)
        {
            // Flag 1 opens the file read-write and 0 read-only. The id is stored as H5F.open
            // returns it.
            return new Hdf5File(H5F.open(filePath, write ? 1U : 0), filePath);
        }

        public void ThrowParseException(string message)
        {
            // Line and column are 0 and there is no line content, since a binary file has no text
            // position.
            throw new FileParseException(message, _filePath, 0, 0, null);
        }

        public string? GetAttributeString(string path, string attributeName)
        {
            string[] strings = GetAttributeStringArray(path, attributeName);
            if (strings == null)
            {
                return null;
            }
            // An empty array gives null. More than one element throws InvalidOperationException.
            return strings.SingleOrDefault();
        }

        public void SetAttributeStringArray(string path, string attributeName, params string[] values)
        {
            long aid1 = H5A.open_by_name(_fileId, path, attributeName, 0, 0);
            long atype = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
            H5T.set_cset(atype, H5T.cset_t.UTF8);
            H5T.set_strpad(atype, H5T.str_t.NULLTERM);
            long space = H5S.create_simple(1, new ulong[] { (ulong)values.Length }, null);

            // An existing attribute is deleted and created again, so its dataspace matches the new
            // count. For example, a 3-element attribute rewritten with 2 values gets a 2-element
            // dataspace.
            if (aid1 != -1)
            {
                // Attribute already exists.
                H5A.delete_by_name(_fileId, path, attributeName);
            }

            H5A.close(aid1);
            aid1 = H5A.create_by_name(_fileId, path, attributeName, atype, space);

            // Create pointers to each string
            GCHandle[] stringHandles = new GCHandle[values.Length];
            IntPtr[] stringPointers = new IntPtr[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Each string is encoded with an explicit terminating NUL, because the
                // variable-length string type is NULLTERM. It stays pinned so its address holds
                // until H5A.write returns.
                stringHandles[i] = GCHandle.Alloc(Encoding.UTF8.GetBytes(values[i] + "\0"), GCHandleType.Pinned);
                stringPointers[i] = stringHandles[i].AddrOfPinnedObject();
            }

            // Pin the pointers array
            GCHandle pointersHandle = GCHandle.Alloc(stringPointers, GCHandleType.Pinned);

            // Write the data
            H5A.write(aid1, atype, pointersHandle.AddrOfPinnedObject());

            // Free all allocated handles
            pointersHandle.Free();
            // The string buffers are freed only after the write, because the native call reads
            // from them.
            for (int i = 0; i < values.Length; i++)
            {
                stringHandles[i].Free();
            }

            H5A.close(aid1);
            H5S.close(space);
            H5T.close(atype);
            
        }

        public Array GetDataSet(String path)
        {
            long did = H5D.open(_fileId, path);
            if (did == -1)
            {
                return null;
            }
            long space = H5D.get_space(did);
            long type = H5D.get_type(did);
            Type dataType = GetCliType(type);
            // Classes that GetCliType maps to null, such as strings and compounds, give null.
            // Integer or float widths it does not list throw instead.
            if (dataType == null)
            {
                H5D.close(did);
                H5S.close(space);
                return null;
            }
            int dimensions = H5S.get_simple_extent_ndims(space);
            Array array;
            // The point count is the product of the extents, so a 3x4 data set gives 12.
            long totalSize = H5S.get_simple_extent_npoints(space);

            if (dimensions >= 0 && totalSize >= 0)
            {
                ulong[] dims = new ulong[dimensions];
                ulong[] max = new ulong[dimensions];
                // The second argument receives the current extents, which size the managed array.
                // A 3x4 data set gives a 3x4 array.
                long ret = H5S.get_simple_extent_dims(space, max, dims);
                long[] size = max.Select(d => Convert.ToInt64(d)).ToArray();
                array = Array.CreateInstance(dataType, size);

                if (type == H5T.C_S1)
                {
                    H5T.set_size(type, new IntPtr(2)); // null terminator char
                }

                ret = H5S.create_simple(dimensions, max, dims);
            
                // The array is pinned so H5D.read writes straight into its storage. Its element
                // type comes from GetCliType, so the element sizes match.
                GCHandle arrayHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
                H5D.read(did, type, ret, space, 0, arrayHandle.AddrOfPinnedObject());
                arrayHandle.Free();
            }
            else
            {
                // A negative rank or count gives a one-dimensional array of length 0.
                array = Array.CreateInstance(dataType, new long[1]);
            }
            
            H5D.close(did);
            H5S.close(space);

            return array;
        }

        public void Close()
        {
            if (_fileId != 0)
            {
                H5F.close(_fileId);
                _fileId = 0;
            }
        }

        /// <summary>
        /// The class and byte size pick the type. Only a 1-byte integer maps to unsigned byte,
        /// since the sign is not read. A listed non-numeric class gives null, while an unlisted
        /// size falls through to the throw. For example, a 3-byte integer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Type GetCliType(long typeId)
        {
            H5T.class_t cls = H5T.get_class(typeId);
            int typeSize = (int)H5T.get_size(typeId);

            switch (cls)
            {
                case H5T.class_t.INTEGER:
                    if (typeSize == 1) return typeof(byte);
                    if (typeSize == 2) return typeof(short);
                    if (typeSize == 4) return typeof(int);
                    if (typeSize == 8) return typeof(long);
                    break;
                case H5T.class_t.FLOAT:
                    if (typeSize == 4) return typeof(float);
                    if (typeSize == 8) return typeof(double);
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

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// When called from the finalizer with disposing false, Close is skipped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed resources.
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
            // The finalizer is not needed after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
