// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5E
    {
        public const long DEFAULT = 0;

        [DllImport(H5.Lib, EntryPoint = "H5Eset_auto2")]
        public static extern int set_auto(long estack_id, IntPtr func, IntPtr client_data);
    }
}
