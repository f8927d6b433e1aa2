// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5O
    {
        [DllImport(H5.Lib, EntryPoint = "H5Oopen")]
        public static extern long open(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(H5.Lib, EntryPoint = "H5Oclose")]
        public static extern int close(long object_id);

        /// <summary>
        /// Unlike the package's plain extern binding, this stub calls H5E.OnThread before calling
        /// H5Ocopy.
        /// </summary>
        public static int copy(long src_loc_id, string src_name, long dst_loc_id, string dst_name, long ocpypl_id = H5P.DEFAULT, long lcpl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Ocopy(src_loc_id, src_name, dst_loc_id, dst_name, ocpypl_id, lcpl_id);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Ocopy(long src_loc_id, string src_name, long dst_loc_id, string dst_name, long ocpypl_id, long lcpl_id);
    }
}
