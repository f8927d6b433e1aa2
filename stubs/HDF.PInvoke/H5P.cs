// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5P
    {
        public const long DEFAULT = 0;

        public static readonly long DATASET_CREATE = H5.Global("H5P_CLS_DATASET_CREATE_ID_g");

        [DllImport(H5.Lib, EntryPoint = "H5Pcreate")]
        public static extern long create(long cls_id);

        [DllImport(H5.Lib, EntryPoint = "H5Pclose")]
        public static extern int close(long plist);

        [DllImport(H5.Lib, EntryPoint = "H5Pset_chunk")]
        public static extern int set_chunk(long plist_id, int ndims, ulong[] dim);

        [DllImport(H5.Lib, EntryPoint = "H5Pget_chunk")]
        public static extern int get_chunk(long plist_id, int max_ndims, ulong[] dim);

        [DllImport(H5.Lib, EntryPoint = "H5Pset_deflate")]
        public static extern int set_deflate(long plist_id, uint level);

        [DllImport(H5.Lib, EntryPoint = "H5Pget_nfilters")]
        public static extern int get_nfilters(long plist_id);
    }
}
