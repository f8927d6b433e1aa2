// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;
using System.Text;

namespace HDF.PInvoke
{
    public static partial class H5A
    {
        /// <summary>
        /// Unlike HDF.PInvoke, where create is a direct import of H5Acreate2, this stub first calls
        /// H5E.OnThread, so the calling thread takes on the error printing last set through
        /// H5E.set_auto before the native call runs.
        /// </summary>
        public static long create(long loc_id, string attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Acreate2(loc_id, attr_name, type_id, space_id, acpl_id, aapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Acreate2(long loc_id, string attr_name, long type_id, long space_id, long acpl_id, long aapl_id);

        public static long create_by_name(long loc_id, string obj_name, string attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Acreate_by_name(loc_id, obj_name, attr_name, type_id, space_id, acpl_id, aapl_id, lapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern long H5Acreate_by_name(long loc_id, string obj_name, string attr_name, long type_id, long space_id, long acpl_id, long aapl_id, long lapl_id);

        [DllImport(H5.Lib, EntryPoint = "H5Aopen")]
        public static extern long open(long obj_id, string attr_name, long aapl_id = H5P.DEFAULT);

        [DllImport(H5.Lib, EntryPoint = "H5Aopen_by_name")]
        public static extern long open_by_name(long loc_id, string obj_name, string attr_name, long aapl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);

        [DllImport(H5.Lib, EntryPoint = "H5Aclose")]
        public static extern int close(long attr_id);

        /// <summary>
        /// delete likewise runs H5E.OnThread before H5Adelete, a step that HDF.PInvoke's direct
        /// import does not take.
        /// </summary>
        public static int delete(long loc_id, string name)
        {
            H5E.OnThread();
            return H5Adelete(loc_id, name);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Adelete(long loc_id, string name);

        public static int delete_by_name(long loc_id, string obj_name, string attr_name, long lapl_id = H5P.DEFAULT)
        {
            H5E.OnThread();
            return H5Adelete_by_name(loc_id, obj_name, attr_name, lapl_id);
        }

        [DllImport(H5.Lib)]
        private static extern int H5Adelete_by_name(long loc_id, string obj_name, string attr_name, long lapl_id);

        [DllImport(H5.Lib, EntryPoint = "H5Aexists")]
        public static extern int exists(long obj_id, string attr_name);

        [DllImport(H5.Lib, EntryPoint = "H5Aread")]
        public static extern int read(long attr_id, long type_id, IntPtr buf);

        [DllImport(H5.Lib, EntryPoint = "H5Awrite")]
        public static extern int write(long attr_id, long mem_type_id, IntPtr buf);

        [DllImport(H5.Lib, EntryPoint = "H5Aget_space")]
        public static extern long get_space(long attr_id);

        [DllImport(H5.Lib, EntryPoint = "H5Aget_type")]
        public static extern long get_type(long attr_id);

        [DllImport(H5.Lib, EntryPoint = "H5Aget_num_attrs")]
        public static extern int get_num_attrs(long loc_id);

        [DllImport(H5.Lib, EntryPoint = "H5Aget_name_by_idx")]
        public static extern IntPtr get_name_by_idx(long loc_id, string obj_name, H5.index_t idx_type, H5.iter_order_t order, ulong n, StringBuilder name, IntPtr size, long lapl_id = H5P.DEFAULT);
    }
}
