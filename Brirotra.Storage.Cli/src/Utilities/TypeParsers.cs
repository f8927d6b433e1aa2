/*
 * Parses text into each of the ten numeric element types using the invariant culture. GetParser
 * returns one of those parsers as a Func<string, T>, chosen by T.
 */
using System.Globalization;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Provides type-specific parsing functions to avoid duplication
/// </summary>
public static class TypeParsers
{
    /// <summary>
    /// The invariant culture fixes '.' as the decimal separator on every machine, so "1.5" parses
    /// as 1.5 even where the local culture uses a comma. Null input throws ArgumentNullException,
    /// and malformed text throws FormatException.
    /// </summary>
    public static float ParseFloat(string s) =>
        float.Parse(s, CultureInfo.InvariantCulture);

    public static double ParseDouble(string s) =>
        double.Parse(s, CultureInfo.InvariantCulture);

    public static sbyte ParseSByte(string s) =>
        sbyte.Parse(s, CultureInfo.InvariantCulture);

    public static short ParseInt16(string s) =>
        short.Parse(s, CultureInfo.InvariantCulture);

    public static int ParseInt32(string s) =>
        int.Parse(s, CultureInfo.InvariantCulture);

    public static long ParseInt64(string s) =>
        long.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// The integer parsers throw OverflowException for values outside the type's range, for example
    /// "256" for byte or "-1" for any unsigned type.
    /// </summary>
    public static byte ParseByte(string s) =>
        byte.Parse(s, CultureInfo.InvariantCulture);

    public static ushort ParseUInt16(string s) =>
        ushort.Parse(s, CultureInfo.InvariantCulture);

    public static uint ParseUInt32(string s) =>
        uint.Parse(s, CultureInfo.InvariantCulture);

    public static ulong ParseUInt64(string s) =>
        ulong.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Get the appropriate parser function for a given type
    /// </summary>
    public static Func<string, T> GetParser<T>() where T : struct
    {
        // T is compared once, here. The returned delegate boxes the parsed value and unboxes it to
        // T, which succeeds because the branch matched T exactly. Any other T, such as decimal,
        // throws NotSupportedException at this call rather than at parse time.
        var type = typeof(T);

        if (type == typeof(float))
            return s => (T)(object)ParseFloat(s);
        if (type == typeof(double))
            return s => (T)(object)ParseDouble(s);
        if (type == typeof(sbyte))
            return s => (T)(object)ParseSByte(s);
        if (type == typeof(short))
            return s => (T)(object)ParseInt16(s);
        if (type == typeof(int))
            return s => (T)(object)ParseInt32(s);
        if (type == typeof(long))
            return s => (T)(object)ParseInt64(s);
        if (type == typeof(byte))
            return s => (T)(object)ParseByte(s);
        if (type == typeof(ushort))
            return s => (T)(object)ParseUInt16(s);
        if (type == typeof(uint))
            return s => (T)(object)ParseUInt32(s);
        if (type == typeof(ulong))
            return s => (T)(object)ParseUInt64(s);

        throw new NotSupportedException($"No parser available for type {type.Name}");
    }
}
