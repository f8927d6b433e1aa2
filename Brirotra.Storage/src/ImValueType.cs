namespace Brirotra.Storage;

/// <summary>
/// Element type of a tensor. Several names stand for the same type: the callers use them all.
/// Q formats are fixed-point values with a shift, D formats integers with a scale and an offset.
/// </summary>
public enum ImValueType
{
    Float32 = 1, Float = Float32, FLOAT32 = Float32,
    Float64 = 2, Double = Float64, FLOAT64 = Float64,
    Int8 = 3, Sint8 = Int8, Signed8 = Int8, INT8 = Int8,
    Int16 = 4, Sint16 = Int16, Signed16 = Int16, INT16 = Int16,
    Int32 = 5, Sint32 = Int32, Signed32 = Int32, INT32 = Int32,
    Int64 = 6, Sint64 = Int64, Signed64 = Int64, INT64 = Int64,
    UInt8 = 7, Uint8 = UInt8, Unsigned8 = UInt8, UINT8 = UInt8,
    UInt16 = 8, Uint16 = UInt16, Unsigned16 = UInt16, UINT16 = UInt16,
    UInt32 = 9, Uint32 = UInt32, Unsigned32 = UInt32, UINT32 = UInt32,
    UInt64 = 10, Uint64 = UInt64, Unsigned64 = UInt64, UINT64 = UInt64,
    Q7 = 11, Q8 = Q7, Quantized8 = Q7, QInt8 = Q7, QuantizedInt8 = Q7,
    Q15 = 12, Q16 = Q15, Quantized16 = Q15, QInt16 = Q15, QuantizedInt16 = Q15,
    Q31 = 13, Q32 = Q31, Quantized32 = Q31, QInt32 = Q31, QuantizedInt32 = Q31,
    D8 = 14, QuantizedU8 = D8, QUInt8 = D8, QuantizedUInt8 = D8,
    D16 = 15, QuantizedU16 = D16, QUInt16 = D16, QuantizedUInt16 = D16,
    D32 = 16, QuantizedU32 = D32, QUInt32 = D32, QuantizedUInt32 = D32,
}

public static class ImValueTypeExtensions
{
    public static bool IsQFormat(this ImValueType type) => type is ImValueType.Q7 or ImValueType.Q15 or ImValueType.Q31;

    public static bool IsDFormat(this ImValueType type) => type is ImValueType.D8 or ImValueType.D16 or ImValueType.D32;

    public static bool IsQuantized(this ImValueType type) => type.IsQFormat() || type.IsDFormat();

    /// <summary>
    /// The CLR element type a tensor of this type is read as; Q formats read as the signed integer
    /// of their width, D formats as the unsigned one.
    /// </summary>
    public static Type GetDotNetType(this ImValueType type) => type switch
    {
        ImValueType.Float32 => typeof(float),
        ImValueType.Float64 => typeof(double),
        ImValueType.Int8 or ImValueType.Q7 => typeof(sbyte),
        ImValueType.Int16 or ImValueType.Q15 => typeof(short),
        ImValueType.Int32 or ImValueType.Q31 => typeof(int),
        ImValueType.Int64 => typeof(long),
        ImValueType.UInt8 or ImValueType.D8 => typeof(byte),
        ImValueType.UInt16 or ImValueType.D16 => typeof(ushort),
        ImValueType.UInt32 or ImValueType.D32 => typeof(uint),
        ImValueType.UInt64 => typeof(ulong),
        _ => throw new NotSupportedException($"Type {type} not supported")
    };
}
