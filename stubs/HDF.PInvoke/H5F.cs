// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5F
    {
        public const uint ACC_RDONLY = 0;
        public const uint ACC_RDWR = 1;
        public const uint ACC_TRUNC = 2;
        public const uint ACC_EXCL = 4;

        public enum scope_t { LOCAL = 0, GLOBAL = 1 }

        /// <summary>
        /// Unlike HDF.PInvoke's direct imports, create, open and close here call H5E.OnThread first
        /// to give the thread the error printing last set.
        /// </summary>
        public static long create(string filename, uint flags, long create_plist = H5P.DEFAULT, long access_plist = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Fcreate(filename, flags, create_plist, access_plist);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Fcreate(string filename, uint flags, long create_plist, long access_plist);

        public static long open(string filename, uint flags, long plist = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Fopen(filename, flags, plist);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Fopen(string filename, uint flags, long plist);

        public static int close(long file_id)
        {
            H5E.OnThread();
            return H5Fclose(file_id);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Fclose(long file_id);

        [DllImport(H5.Lib, EntryPoint = "H5Fflush")]
        public static extern int flush(long object_id, scope_t scope);

        [DllImport(H5.Lib, EntryPoint = "H5Fget_filesize")]
        public static extern int get_filesize(long file_id, ref ulong size);
    }
}
