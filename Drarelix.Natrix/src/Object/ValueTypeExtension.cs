/*
 * Gives the ValueType enum its conversions: byte size, short and long display names, value ranges,
 * C and CLI type names, parsing from text and mapping back from CLI types. The quantized dynamic
 * types share the ranges, C types and CLI types of the signed integer of the same width, so
 * mapping from CLI types only produces plain integer members. ShortNames is built once at type
 * load from GetShortName, and TryParseShortName accepts every name it produces.
 */
using System;
using System.Linq;

namespace Drarelix.Natrix.Object
{
    public static class ValueTypeExtension
    {
        public static int ByteSize(this ValueType type)
        {
            // Takes the byte size from the low four bits of the enum value, so the result is
            // whatever each member's numeric value holds there.
            return (int)type & 0x0f;
        }
        /// <summary>
        /// Trying to convert from string to valuetype.
        /// </summary>
        public static bool TryParseShortName(this string type, out ValueType result)
        {
            // Lower-casing and stripping a leading system. prefix lets CLI type names match too,
            // e.g. System.Single becomes single and parses as Float32; null skips both steps and
            // falls to the default case.
            string t = type?.ToLowerInvariant();
            if (t != null && t.StartsWith("system."))
                t = t.Substring("system.".Length);

            switch (t)
            {
                // Each group of labels lists the accepted spellings for one member; matching is
                // exact after lower-casing, so surrounding spaces or other prefixes fail.
                case "single":
                case "float":
                case "f32":
                case "float32":
                    result = ValueType.Float32;
                    return true;
                case "double":
                case "f64":
                case "float64":
                    result = ValueType.Float64;
                    return true;
                case "i8":
                case "s8":
                // byte maps to signed Int8 here, as unsigned byte does in ConvertToValueType.
                case "byte":
                case "int8":
                    result = ValueType.Int8;
                    return true;
                case "short":
                case "int16":
                case "i16":
                case "s16":
                    result = ValueType.Int16;
                    return true;
                case "int32":
                case "i32":
                case "s32":
                // Plain int and long follow C# widths here, so long parses as Int64.
                case "int":
                    result = ValueType.Int32;
                    return true;
                case "int64":
                case "i64":
                case "s64":
                case "long":
                    result = ValueType.Int64;
                    return true;
                // The quantized types accept qdynN and the shorter qdN, the latter being what
                // GetShortName produces.
                case "qdyn8":
                case "qd8":
                    result = ValueType.QDyn8;
                    return true;
                case "qdyn16":
                case "qd16":
                    result = ValueType.QDyn16;
                    return true;
                case "qdyn32":
                case "qd32":
                    result = ValueType.QDyn32;
                    return true;
                default:
                    // Unknown text, including void from GetShortName, returns false with None.
                    result = ValueType.None;
                    return false;
            }
        }

        public static bool IsQDyn(this ValueType type)
        {
            // Only these three members count as quantized; Int8 through Int32 share their storage
            // types but return false.
            return type == ValueType.QDyn8 ||
                type == ValueType.QDyn16 ||
                type == ValueType.QDyn32;
        }

        public static string GetShortName(this ValueType type)
        {
            switch (type)
            {
                // The signed integers print with an s prefix, e.g. Int16 as s16; any value outside
                // these cases throws.
                case ValueType.None:
                    return "void";
                case ValueType.Float32:
                    return "f32";
                case ValueType.Float64:
                    return "f64";
                case ValueType.Int8:
                    return "s8";
                case ValueType.Int16:
                    return "s16";
                case ValueType.Int32:
                    return "s32";
                case ValueType.Int64:
                    return "s64";
                case ValueType.QDyn8:
                    return "qd8";
                case ValueType.QDyn16:
                    return "qd16";
                case ValueType.QDyn32:
                    return "qd32";
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Gives readable names with bit widths for messages; None reads void and unknown values
        /// throw.
        /// </summary>
        public static string GetLongName(this ValueType type)
        {
            switch (type)
            {
                case ValueType.None:
                    return "void";
                case ValueType.Float32:
                    return "float (32 bit)";
                case ValueType.Float64:
                    return "double (64 bit)";
                case ValueType.Int8:
                    return "byte (8 bit)";
                case ValueType.Int16:
                    return "short (16 bit)";
                case ValueType.Int32:
                    return "int (32 bit)";
                case ValueType.Int64:
                    return "long (64 bit)";
                case ValueType.QDyn8:
                    return "Quantized Dynamic (8 bit)";
                case ValueType.QDyn16:
                    return "Quantized Dynamic (16 bit)";
                case ValueType.QDyn32:
                    return "Quantized Dynamic (32 bit)";
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Returns the boxed minimum of the CLR type used to store the value, e.g. sbyte.MinValue
        /// (-128) for Int8 and QDyn8; None gives null and unknown values throw.
        /// </summary>
        public static object Min(this ValueType type)
        {
            switch (type)
            {
                case ValueType.None:
                    return null;
                case ValueType.Float32:
                    return float.MinValue;
                case ValueType.Float64:
                    return double.MinValue;
                case ValueType.Int8:
                    return sbyte.MinValue;
                case ValueType.Int16:
                    return short.MinValue;
                case ValueType.Int32:
                    return int.MinValue;
                case ValueType.Int64:
                    return long.MinValue;
                case ValueType.QDyn8:
                    return sbyte.MinValue;
                case ValueType.QDyn16:
                    return short.MinValue;
                case ValueType.QDyn32:
                    return int.MinValue;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Mirrors Min with the upper bound, e.g. 32767 for Int16 and QDyn16; for the float types
        /// this is the largest finite value, not infinity.
        /// </summary>
        public static object Max(this ValueType type)
        {
            switch (type)
            {
                case ValueType.None:
                    return null;
                case ValueType.Float32:
                    return float.MaxValue;
                case ValueType.Float64:
                    return double.MaxValue;
                case ValueType.Int8:
                    return sbyte.MaxValue;
                case ValueType.Int16:
                    return short.MaxValue;
                case ValueType.Int32:
                    return int.MaxValue;
                case ValueType.Int64:
                    return long.MaxValue;
                case ValueType.QDyn8:
                    return sbyte.MaxValue;
                case ValueType.QDyn16:
                    return short.MaxValue;
                case ValueType.QDyn32:
                    return int.MaxValue;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Get the C type name as string.
        /// </summary>
        public static string GetCType(this ValueType type)
        {
            // The quantized types use fixed-width C integer types matching their size.
            switch (type)
            {
                case ValueType.None:
                    return "void";
                case ValueType.Float32:
                    return "float";
                case ValueType.Float64:
                    return "double";
                case ValueType.Int8:
                    return "int8_t";
                case ValueType.Int16:
                    return "int16_t";
                case ValueType.Int32:
                    // Int32 uses the plain C name int, while Int64 and QDyn32 use int64_t and
                    // int32_t; generated code depends on the target's int width for Int32.
                    return "int";
                case ValueType.Int64:
                    return "int64_t";
                case ValueType.QDyn8:
                    return "int8_t";
                case ValueType.QDyn16:
                    return "int16_t";
                case ValueType.QDyn32:
                    return "int32_t";
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Get the CLI type.
        /// </summary>
        public static Type GetCliType(this ValueType type)
        {
            // QDyn members map to the same CLI type as the integer of equal width, so converting
            // that type back gives the plain integer, e.g. QDyn16 becomes short and then Int16.
            switch (type)
            {
                case ValueType.None:
                    return typeof(void);
                case ValueType.Float32:
                    return typeof(float);
                case ValueType.Float64:
                    return typeof(double);
                case ValueType.Int8:
                    return typeof(sbyte);
                case ValueType.Int16:
                    return typeof(short);
                case ValueType.Int32:
                    return typeof(int);
                case ValueType.Int64:
                    return typeof(long);
                case ValueType.QDyn8:
                    return typeof(sbyte);
                case ValueType.QDyn16:
                    return typeof(short);
                case ValueType.QDyn32:
                    return typeof(int);
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Unsigned CLI types map to the signed member of equal width, e.g. ushort to Int16, and
        /// Min and Max then report the signed range; any other type, such as decimal or bool,
        /// throws ArgumentException.
        /// </summary>
        public static ValueType ConvertToValueType(this Type type)
        {
            if (type == typeof(float))
            {
                return ValueType.Float32;
            }
            else if (type == typeof(double))
            {
                return ValueType.Float64;
            }
            else if (type == typeof(byte) || type == typeof(sbyte))
            {
                // Both byte and sbyte give Int8, so the signedness of the source type is not kept.
                return ValueType.Int8;
            }
            else if (type == typeof(ushort) || type == typeof(short))
            {
                return ValueType.Int16;
            }
            else if (type == typeof(uint) || type == typeof(int))
            {
                return ValueType.Int32;
            }
            else if (type == typeof(ulong) || type == typeof(long))
            {
                return ValueType.Int64;
            }
            else if (type == typeof(void))
            {
                // void maps to None, the inverse of GetCliType for None.
                return ValueType.None;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Built during static initialization in Enum.GetValues order, skipping None; every other
        /// enum member needs a case in GetShortName, or that method throws and the type initializer
        /// fails.
        /// </summary>
        public static string[] ShortNames = Enum.GetValues(typeof(ValueType))
                .Cast<ValueType>()
                .Where(x => x != ValueType.None)
                .Select(GetShortName)
                .ToArray();
    }
}
