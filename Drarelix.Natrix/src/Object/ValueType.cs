namespace Drarelix.Natrix.Object;

/// <summary>
/// First nibble is bit encoding, second nibble is number of bytes
/// </summary>
public enum ValueType
{
    /// <summary>
    /// The header's TYPE_ID defines use these exact numbers, so changing one changes the generated
    /// C API.
    /// </summary>
    None = 0,
    Float32 = 0x14,
    Float64 = 0x18,
    Int8 = 0x21,
    Int16 = 0x22,
    Int32 = 0x24,
    Int64 = 0x28,
    QDyn8 = 0x31,
    QDyn16 = 0x32,
    QDyn32 = 0x34,
}
