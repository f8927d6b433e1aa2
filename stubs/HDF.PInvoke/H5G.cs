// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5G
    {
        public enum storage_type_t { UNKNOWN = -1, SYMBOL_TABLE = 0, COMPACT = 1, DENSE = 2 }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public storage_type_t storage_type;
            public ulong nlinks;
            public long max_corder;
            [MarshalAs(UnmanagedType.U1)] public bool mounted;
        }

        /// <summary>
        /// create calls H5E.OnThread before H5Gcreate2, a step that HDF.PInvoke, which imports the
        /// function directly, does not take.
        /// </summary>
        public static long create(long loc_id, string name, long lcpl_id = H5P.DEFAULT, long gcpl_id = H5P.DEFAULT, long gapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Gcreate2(loc_id, name, lcpl_id, gcpl_id, gapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Gcreate2(long loc_id, string name, long lcpl_id, long gcpl_id, long gapl_id);

        [DllImport(H5.Lib, EntryPoint = "H5Gopen2")]
        public static extern long open(long loc_id, string name, long gapl_id = H5P.DEFAULT);

        [DllImport(H5.Lib, EntryPoint = "H5Gclose")]
        public static extern int close(long group_id);

        [DllImport(H5.Lib, EntryPoint = "H5Gget_info")]
        public static extern int get_info(long group_id, ref info_t group_info);
    }
}
