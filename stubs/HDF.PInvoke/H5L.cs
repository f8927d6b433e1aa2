// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;
using System.Text;

namespace HDF.PInvoke
{
    public static partial class H5L
    {
        [DllImport(H5.Lib, EntryPoint = "H5Lexists")]
        public static extern int exists(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        /// <summary>
        /// Unlike the package, which binds H5Ldelete as a plain extern, this stub calls
        /// H5E.OnThread before the native call; move does likewise.
        /// </summary>
        public static int delete(long loc_id, string name, long lapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Ldelete(loc_id, name, lapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Ldelete(long loc_id, string name, long lapl_id);

        public static int move(long src_loc, string src_name, long dst_loc, string dst_name, long lcpl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Lmove(src_loc, src_name, dst_loc, dst_name, lcpl_id, lapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Lmove(long src_loc, string src_name, long dst_loc, string dst_name, long lcpl_id, long lapl_id);

        [DllImport(H5.Lib, EntryPoint = "H5Lget_name_by_idx")]
        public static extern IntPtr get_name_by_idx(long loc_id, string group_name, H5.index_t idx_type, H5.iter_order_t order, ulong n, StringBuilder name, IntPtr size, long lapl_id = H5P.DEFAULT);
    }
}
