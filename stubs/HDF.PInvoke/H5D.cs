// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5D
    {
        /// <summary>
        /// As in H5A, this stub calls H5E.OnThread before H5Dcreate2, whereas HDF.PInvoke imports
        /// the function directly.
        /// </summary>
        public static long create(long loc_id, string name, long type_id, long space_id, long lcpl_id = H5P.DEFAULT, long dcpl_id = H5P.DEFAULT, long dapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Dcreate2(loc_id, name, type_id, space_id, lcpl_id, dcpl_id, dapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Dcreate2(long loc_id, string name, long type_id, long space_id, long lcpl_id, long dcpl_id, long dapl_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dopen2")]
        public static extern long open(long file_id, string name, long dapl_id = H5P.DEFAULT);

        [DllImport(H5.Lib, EntryPoint = "H5Dclose")]
        public static extern int close(long dset_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dget_space")]
        public static extern long get_space(long dset_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dget_type")]
        public static extern long get_type(long dset_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dget_create_plist")]
        public static extern long get_create_plist(long dset_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dread")]
        public static extern int read(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        /// <summary>
        /// write likewise hands the error printing to the calling thread first, unlike
        /// HDF.PInvoke's direct import; set_extent below does the same.
        /// </summary>
        public static int write(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf)
        {
            H5E.OnThread();
            return H5Dwrite(dset_id, mem_type_id, mem_space_id, file_space_id, plist_id, buf);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Dwrite(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(H5.Lib, EntryPoint = "H5Dget_storage_size")]
        public static extern ulong get_storage_size(long dset_id);

        [DllImport(H5.Lib, EntryPoint = "H5Dvlen_reclaim")]
        public static extern int vlen_reclaim(long type_id, long space_id, long plist_id, IntPtr buf);

        public static int set_extent(long dset_id, ulong[] size)
        {
            H5E.OnThread();
            return H5Dset_extent(dset_id, size);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Dset_extent(long dset_id, ulong[] size);
    }
}
