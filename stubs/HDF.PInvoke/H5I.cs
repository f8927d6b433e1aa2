// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5I
    {
        public enum type_t { UNINIT = -2, BADID = -1, FILE = 1, GROUP = 2, DATATYPE = 3, DATASPACE = 4, DATASET = 5, ATTR = 6 }

        [DllImport(H5.Lib, EntryPoint = "H5Iget_type")]
        public static extern type_t get_type(long id);
    }
}
