/*
 * Wraps the HDF5 C calls that the storage layer uses. A static constructor opens the library and
 * silences its error printing, and Check turns negative results into IOException. Helpers walk
 * link paths, list a group's children, and read or write attributes. Values cross the native
 * boundary through pinned managed arrays, and names are fetched with two calls: one for the
 * length, then one into a buffer of that size. WriteAttribute and ReadAttribute agree on one
 * mapping: booleans as a one-byte enum, strings as variable-length UTF-8, and numbers as native
 * types.
 */
using System.Runtime.InteropServices;
using System.Text;
using HDF.PInvoke;

namespace Brirotra.Storage.Hdf5;

/// <summary>
/// Small helpers over the HDF5 C calls: error checks, native types, attributes, links.
/// </summary>
internal static class Hdf5Native
{
    /// <summary>Attributes the storage keeps for itself start with this; the rest is user metadata.</summary>
    public const string SystemPrefix = "__";

    static Hdf5Native()
    {
        // Failed look-ups (a missing link or attribute) are normal here; the C library would
        // print its error stack for each one.
        H5.open();
        // A null handler and null data turn automatic printing off; failures still show up as
        // negative return values.
        H5E.set_auto(H5E.DEFAULT, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>Runs the static constructor: library open, error printing off.</summary>
    public static void Init()
    {
    }

    /// <summary>
    /// HDF5 signals failure with a negative id or status, so status codes can go through here too;
    /// a valid result is returned so the call can be wrapped inline.
    /// </summary>
    public static long Check(long id, string what)
    {
        if (id < 0)
        {
            throw new IOException($"HDF5 call failed: {what}");
        }
        return id;
    }

    /// <summary>
    /// The choice is made by TypeCode, so float maps to NATIVE_FLOAT and ulong to NATIVE_ULLONG;
    /// Boolean, Char, Decimal, String and any other code throw NotSupportedException.
    /// </summary>
    public static long NativeType(Type elementType)
    {
        return Type.GetTypeCode(elementType) switch
        {
            TypeCode.Single => H5T.NATIVE_FLOAT,
            TypeCode.Double => H5T.NATIVE_DOUBLE,
            TypeCode.SByte => H5T.NATIVE_SCHAR,
            TypeCode.Int16 => H5T.NATIVE_SHORT,
            TypeCode.Int32 => H5T.NATIVE_INT,
            TypeCode.Int64 => H5T.NATIVE_LLONG,
            TypeCode.Byte => H5T.NATIVE_UCHAR,
            TypeCode.UInt16 => H5T.NATIVE_USHORT,
            TypeCode.UInt32 => H5T.NATIVE_UINT,
            TypeCode.UInt64 => H5T.NATIVE_ULLONG,
            _ => throw new NotSupportedException($"Element type {elementType} not supported")
        };
    }

    /// <summary>True when every link on the way to the name exists (H5Lexists needs that).</summary>
    public static bool Exists(long fileId, string name)
    {
        // Each prefix is checked in turn, so "/a/b/c" tests "/a", then "/a/b", then "/a/b/c", and
        // stops at the first missing link; "/" has no segments and counts as existing.
        string current = "";
        foreach (string part in name.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            current += "/" + part;
            if (H5L.exists(fileId, current) <= 0)
            {
                return false;
            }
        }
        return true;
    }

    public static string[] ChildNames(long groupId)
    {
        var info = new H5G.info_t();
        Check(H5G.get_info(groupId, ref info), "H5Gget_info");
        var names = new string[info.nlinks];
        for (ulong i = 0; i < info.nlinks; i++)
        {
            // Links are taken by index in ascending name order, so the names come out sorted by
            // name.
            names[i] = ReadName((sb, size) => H5L.get_name_by_idx(groupId, ".", H5.index_t.NAME, H5.iter_order_t.INC, i, sb, size));
        }
        return names;
    }

    private static string ReadName(Func<StringBuilder, IntPtr, IntPtr> call)
    {
        // A null buffer makes the call return the length without the terminating NUL; the second
        // call gets one byte more so the name is not cut short.
        long length = call(null, IntPtr.Zero).ToInt64();
        var builder = new StringBuilder((int)length + 1);
        call(builder, new IntPtr(length + 1));
        return builder.ToString();
    }

    public static IReadOnlyDictionary<string, object> ReadAttributes(long objectId, bool system)
    {
        var result = new Dictionary<string, object>();
        int count = H5A.get_num_attrs(objectId);
        for (int i = 0; i < count; i++)
        {
            string name = ReadName((sb, size) => H5A.get_name_by_idx(objectId, ".", H5.index_t.NAME, H5.iter_order_t.INC, (ulong)i, sb, size));
            // With system true only prefixed names are kept, with false only the others; values of
            // unsupported classes come back as null.
            if (name.StartsWith(SystemPrefix) == system)
            {
                result[name] = ReadAttribute(objectId, name);
            }
        }
        return result;
    }

    public static object ReadAttribute(long objectId, string name)
    {
        if (H5A.exists(objectId, name) <= 0)
        {
            return null;
        }
        long attr = Check(H5A.open(objectId, name), "H5Aopen " + name);
        long space = H5A.get_space(attr);
        long type = H5A.get_type(attr);
        try
        {
            int rank = H5S.get_simple_extent_ndims(space);
            int n = (int)H5S.get_simple_extent_npoints(space);
            int size = (int)H5T.get_size(type);
            Array values;
            switch (H5T.get_class(type))
            {
                case H5T.class_t.INTEGER:
                    // Signed integers of up to four bytes are read as int; all others, unsigned
                    // ones included, are widened to long, so a stored uint of 3000000000 comes
                    // back as a long.
                    values = size <= 4 && H5T.get_sign(type) == H5T.sign_t.SGN ? ReadArray<int>(attr, H5T.NATIVE_INT, n) : ReadArray<long>(attr, H5T.NATIVE_LLONG, n);
                    break;
                case H5T.class_t.FLOAT:
                    values = size == 4 ? ReadArray<float>(attr, H5T.NATIVE_FLOAT, n) : ReadArray<double>(attr, H5T.NATIVE_DOUBLE, n);
                    break;
                case H5T.class_t.ENUM:
                    // Each value is read as one byte in the enum's own type, and any non-zero byte
                    // becomes true, matching the FALSE=0/TRUE=1 enum that WriteAttribute creates.
                    values = ReadArray<byte>(attr, type, n).Select(b => b != 0).ToArray();
                    break;
                case H5T.class_t.STRING:
                    values = ReadStrings(attr, type, space, n, size);
                    break;
                default:
                    return null;
            }
            // Rank 0 means a scalar dataspace, so its single value is returned on its own;
            // one-dimensional attributes stay arrays even with one element.
            return rank == 0 ? values.GetValue(0) : values;
        }
        finally
        {
            H5T.close(type);
            H5S.close(space);
            H5A.close(attr);
        }
    }

    private static T[] ReadArray<T>(long attr, long memType, int n)
    {
        var values = new T[n];
        var handle = GCHandle.Alloc(values, GCHandleType.Pinned);
        try
        {
            Check(H5A.read(attr, memType, handle.AddrOfPinnedObject()), "H5Aread");
        }
        finally
        {
            handle.Free();
        }
        return values;
    }

    private static string[] ReadStrings(long attr, long type, long space, int n, int size)
    {
        var result = new string[n];
        // Variable-length strings are read as char pointers that the library allocates, then
        // decoded as UTF-8; a null pointer becomes an empty string.
        if (H5T.is_variable_str(type) > 0)
        {
            long memType = StringType();
            var pointers = new IntPtr[n];
            var handle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
            try
            {
                Check(H5A.read(attr, memType, handle.AddrOfPinnedObject()), "H5Aread");
                for (int i = 0; i < n; i++)
                {
                    result[i] = Marshal.PtrToStringUTF8(pointers[i]) ?? "";
                }
                // The library's string buffers are freed here, while the pointer array is still
                // pinned and before the memory type is closed.
                H5D.vlen_reclaim(memType, space, H5P.DEFAULT, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
                H5T.close(memType);
            }
            return result;
        }
        // Fixed-length strings arrive as n slots of size bytes each, and the padding is trimmed,
        // so "abc" plus five NULs in an 8-byte slot yields "abc".
        byte[] bytes = ReadArray<byte>(attr, type, n * size);
        for (int i = 0; i < n; i++)
        {
            result[i] = Encoding.UTF8.GetString(bytes, i * size, size).TrimEnd('\0', ' ');
        }
        return result;
    }

    /// <summary>A variable-length UTF-8 string type; the caller closes it.</summary>
    private static long StringType()
    {
        long type = H5T.copy(H5T.C_S1);
        H5T.set_size(type, H5T.VARIABLE);
        H5T.set_cset(type, H5T.cset_t.UTF8);
        return type;
    }

    /// <summary>
    /// Writes an attribute, replacing any earlier one. Strings, booleans, int/long/float/double and
    /// their arrays keep their type; other integers are stored as long, anything else as its text.
    /// </summary>
    public static void WriteAttribute(long objectId, string name, object value)
    {
        // H5Acreate fails on an existing name, so any earlier attribute is removed first, whatever
        // its type.
        if (H5A.exists(objectId, name) > 0)
        {
            H5A.delete(objectId, name);
        }
        switch (value)
        {
            case string s:
                WriteStrings(objectId, name, [s], scalar: true);
                break;
            case string[] strings:
                WriteStrings(objectId, name, strings, scalar: false);
                break;
            case bool b:
                long boolType = H5T.enum_create(H5T.NATIVE_SCHAR);
                EnumInsert(boolType, "FALSE", 0);
                EnumInsert(boolType, "TRUE", 1);
                WriteValues(objectId, name, boolType, new[] { (byte)(b ? 1 : 0) }, scalar: true);
                H5T.close(boolType);
                break;
            case int i:
                WriteValues(objectId, name, H5T.NATIVE_INT, new[] { i }, scalar: true);
                break;
            case float f:
                WriteValues(objectId, name, H5T.NATIVE_FLOAT, new[] { f }, scalar: true);
                break;
            case double d:
                WriteValues(objectId, name, H5T.NATIVE_DOUBLE, new[] { d }, scalar: true);
                break;
            case int[] ints:
                WriteValues(objectId, name, H5T.NATIVE_INT, ints, scalar: false);
                break;
            case long[] longs:
                WriteValues(objectId, name, H5T.NATIVE_LLONG, longs, scalar: false);
                break;
            case float[] floats:
                WriteValues(objectId, name, H5T.NATIVE_FLOAT, floats, scalar: false);
                break;
            case double[] doubles:
                WriteValues(objectId, name, H5T.NATIVE_DOUBLE, doubles, scalar: false);
                break;
            // These values are widened to a 64-bit signed integer and read back as long; a ulong
            // above long.MaxValue makes Convert.ToInt64 throw OverflowException.
            case long or uint or short or ushort or byte or sbyte or ulong:
                WriteValues(objectId, name, H5T.NATIVE_LLONG, new[] { Convert.ToInt64(value) }, scalar: true);
                break;
            default:
                // Null and every other type land here and are stored as invariant-culture text, so
                // 1.5m is stored as "1.5".
                WriteStrings(objectId, name, [Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? ""], scalar: true);
                break;
        }
    }

    private static void EnumInsert(long type, string name, byte value)
    {
        // enum_insert reads the value through a pointer, so the single byte is pinned only for the
        // call.
        var handle = GCHandle.Alloc(new[] { value }, GCHandleType.Pinned);
        H5T.enum_insert(type, name, handle.AddrOfPinnedObject());
        handle.Free();
    }

    private static void WriteValues(long objectId, string name, long type, Array values, bool scalar)
    {
        // Non-scalar values get a one-dimensional space sized to the array, so an int[3] becomes
        // an attribute of three ints.
        long space = scalar ? H5S.create(H5S.class_t.SCALAR) : H5S.create_simple(1, [(ulong)values.Length], null);
        long attr = Check(H5A.create(objectId, name, type, space), "H5Acreate " + name);
        var handle = GCHandle.Alloc(values, GCHandleType.Pinned);
        try
        {
            Check(H5A.write(attr, type, handle.AddrOfPinnedObject()), "H5Awrite " + name);
        }
        finally
        {
            handle.Free();
            H5A.close(attr);
            H5S.close(space);
        }
    }

    private static void WriteStrings(long objectId, string name, string[] values, bool scalar)
    {
        long type = StringType();
        // Each string becomes a pinned NUL-terminated UTF-8 buffer, and the attribute receives an
        // array of their addresses, which is the form the variable-length string type takes; the
        // buffers are released only after the write returns.
        var handles = values.Select(v => GCHandle.Alloc(Encoding.UTF8.GetBytes(v + "\0"), GCHandleType.Pinned)).ToArray();
        try
        {
            WriteValues(objectId, name, type, handles.Select(h => h.AddrOfPinnedObject()).ToArray(), scalar);
        }
        finally
        {
            foreach (var handle in handles)
            {
                handle.Free();
            }
            H5T.close(type);
        }
    }
}
