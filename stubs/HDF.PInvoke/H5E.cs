// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5E
    {
        public const long DEFAULT = 0;

        /// <summary>
        /// The error printing last set. Debian's libhdf5 is built thread-safe and keeps it per
        /// thread, so OnThread hands it on to the calling thread. The calls that fail in normal
        /// use call OnThread first: opening, creating or closing a file, and changing one (refused
        /// when it is open read-only, after which closing it fails too).
        /// </summary>
        private static (IntPtr Func, IntPtr Data)? _auto;

        [ThreadStatic]
        private static (IntPtr Func, IntPtr Data)? _threadAuto;

        public static int set_auto(long estack_id, IntPtr func, IntPtr client_data)
        {
            _auto = _threadAuto = (func, client_data);
            return H5Eset_auto2(estack_id, func, client_data);
        }

        /// <summary>Gives the calling thread the error printing last set, once per thread.</summary>
        internal static void OnThread()
        {
            if (_auto is { } auto && _threadAuto != auto)
            {
                _threadAuto = auto;
                H5Eset_auto2(DEFAULT, auto.Func, auto.Data);
            }
        }

        [DllImport(H5.Lib)]
        private static extern int H5Eset_auto2(long estack_id, IntPtr func, IntPtr client_data);
    }
}
