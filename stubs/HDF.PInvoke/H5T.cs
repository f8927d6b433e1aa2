// Stands in for the HDF.PInvoke package: P/Invoke into the system HDF5 C library (Debian: libhdf5-dev).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static partial class H5T
    {
        public static readonly IntPtr VARIABLE = new IntPtr(-1);

        public static readonly long C_S1 = H5.Global("H5T_C_S1_g");
        public static readonly long NATIVE_INT = H5.Global("H5T_NATIVE_INT_g");
        public static readonly long NATIVE_UCHAR = H5.Global("H5T_NATIVE_UCHAR_g");
        public static readonly long NATIVE_SCHAR = H5.Global("H5T_NATIVE_SCHAR_g");
        public static readonly long NATIVE_SHORT = H5.Global("H5T_NATIVE_SHORT_g");
        public static readonly long NATIVE_USHORT = H5.Global("H5T_NATIVE_USHORT_g");
        public static readonly long NATIVE_UINT = H5.Global("H5T_NATIVE_UINT_g");
        public static readonly long NATIVE_LLONG = H5.Global("H5T_NATIVE_LLONG_g");
        public static readonly long NATIVE_ULLONG = H5.Global("H5T_NATIVE_ULLONG_g");
        public static readonly long NATIVE_FLOAT = H5.Global("H5T_NATIVE_FLOAT_g");
        public static readonly long NATIVE_DOUBLE = H5.Global("H5T_NATIVE_DOUBLE_g");

        public enum class_t
        {
            NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME = 2, STRING = 3, BITFIELD = 4, OPAQUE = 5,
            COMPOUND = 6, REFERENCE = 7, ENUM = 8, VLEN = 9, ARRAY = 10, NCLASSES
        }

        public enum cset_t { ERROR = -1, ASCII = 0, UTF8 = 1 }

        public enum str_t { ERROR = -1, NULLTERM = 0, NULLPAD = 1, SPACEPAD = 2 }

        public enum sign_t { ERROR = -1, NONE = 0, SGN = 1, NSGN = 2 }

        [DllImport(H5.Lib, EntryPoint = "H5Tcreate")]
        public static extern long create(class_t type, IntPtr size);

        [DllImport(H5.Lib, EntryPoint = "H5Tcopy")]
        public static extern long copy(long type_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tclose")]
        public static extern int close(long type_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tget_class")]
        public static extern class_t get_class(long type_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tget_size")]
        public static extern IntPtr get_size(long type_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tset_size")]
        public static extern int set_size(long type_id, IntPtr size);

        [DllImport(H5.Lib, EntryPoint = "H5Tget_sign")]
        public static extern sign_t get_sign(long type_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tset_cset")]
        public static extern int set_cset(long type_id, cset_t cset);

        [DllImport(H5.Lib, EntryPoint = "H5Tset_strpad")]
        public static extern int set_strpad(long type_id, str_t strpad);

        [DllImport(H5.Lib, EntryPoint = "H5Tinsert")]
        public static extern int insert(long parent_id, string name, IntPtr offset, long member_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tarray_create2")]
        public static extern long array_create(long base_type_id, uint ndims, ulong[] dim);

        [DllImport(H5.Lib, EntryPoint = "H5Tenum_create")]
        public static extern long enum_create(long base_id);

        [DllImport(H5.Lib, EntryPoint = "H5Tenum_insert")]
        public static extern int enum_insert(long type, string name, IntPtr value);

        [DllImport(H5.Lib, EntryPoint = "H5Tis_variable_str")]
        public static extern int is_variable_str(long type_id);
    }
}
