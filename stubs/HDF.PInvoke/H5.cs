// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5
    {
        /// <summary>Library name used by every DllImport; resolved to the installed libhdf5 at load time.</summary>
        internal const string Lib = "hdf5";

        private static IntPtr _handle;

        [ModuleInitializer]
        internal static void Init()
        {
            NativeLibrary.SetDllImportResolver(typeof(H5).Assembly, Resolve);
            // The lock that the library takes on an open file passes to each child process started
            // meanwhile (gcc, make), and the file can't be opened again while that child runs; so
            // files are not locked, unless the environment says otherwise.
            if (!OperatingSystem.IsWindows())
            {
                setenv("HDF5_USE_FILE_LOCKING", "FALSE", 0);
            }
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        private static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? path)
        {
            return name == Lib ? Handle : IntPtr.Zero;
        }

        internal static IntPtr Handle
        {
            get
            {
                if (_handle != IntPtr.Zero)
                {
                    return _handle;
                }
                foreach (string candidate in Candidates())
                {
                    if (NativeLibrary.TryLoad(candidate, out _handle))
                    {
                        return _handle;
                    }
                }
                throw new DllNotFoundException("HDF5 library not found (install libhdf5-dev).");
            }
        }

        private static IEnumerable<string> Candidates()
        {
            yield return "libhdf5_serial.so";
            yield return "libhdf5.so";
            foreach (string dir in new[] { "/usr/lib/x86_64-linux-gnu", "/usr/lib/aarch64-linux-gnu", "/usr/lib64", "/usr/lib", "/usr/local/lib" })
            {
                if (!Directory.Exists(dir))
                {
                    continue;
                }
                foreach (string pattern in new[] { "libhdf5_serial.so.*", "libhdf5.so.*" })
                {
                    foreach (string file in Directory.GetFiles(dir, pattern).OrderBy(f => f.Length))
                    {
                        yield return file;
                    }
                }
            }
            yield return "hdf5";
        }

        /// <summary>Reads one of the library's global hid_t variables (the H5T_* / H5P_* "constants").</summary>
        internal static long Global(string symbol)
        {
            open();
            return Marshal.ReadInt64(NativeLibrary.GetExport(Handle, symbol));
        }

        public enum index_t { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1, N = 2 }

        public enum iter_order_t { UNKNOWN = -1, INC = 0, DEC = 1, NATIVE = 2, N = 3 }

        [DllImport(Lib, EntryPoint = "H5open")]
        public static extern int open();

        [DllImport(Lib, EntryPoint = "H5free_memory")]
        public static extern int free_memory(IntPtr mem);
    }
}
