namespace Protocol;

/// <summary>
///     DataType defines the data type of the values in a stream.
/// </summary>
public enum DataType
{
    /// <summary>
    ///     Unknown/unsupported data type (invalid)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_UNKNOWN")]
    Unknown = 0,

    /// <summary>
    ///     Unsigned 8-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_U8")] U8 = 1,

    /// <summary>
    ///     Signed 8-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_S8")] S8 = 2,

    /// <summary>
    ///     Unsigned 16-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_U16")] U16 = 3,

    /// <summary>
    ///     Signed 16-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_S16")] S16 = 4,

    /// <summary>
    ///     Unsigned 32-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_U32")] U32 = 5,

    /// <summary>
    ///     Signed 32-bit integer
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_S32")] S32 = 6,

    /// <summary>
    ///     32-bit floating point (float32)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_F32")] F32 = 7,

    /// <summary>
    ///     64-bit floating point (float64)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_F64")] F64 = 8,

    /// <summary>
    ///     Fixed-point format - 8-bit signed (-1.0 to ~1.0)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_Q7")] Q7 = 9,

    /// <summary>
    ///     Fixed-point format - 16-bit signed (-1.0 to ~1.0)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_Q15")] Q15 = 10,

    /// <summary>
    ///     Fixed-point format - 32-bit signed (-1.0 to ~1.0)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_Q31")] Q31 = 11,

    /// <summary>
    ///     Discrete data types
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_D8")] D8 = 12,

    /// <summary>
    /// D16 and D32 are discrete types like D8, at 16 and 32 bits; they carry no summary of their
    /// own.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_D16")]
    D16 = 13,
    /// <summary>
    /// Values come from the protocol definition, so renumbering or reordering members would break
    /// decoding of DataType sent by devices; new types must take new numbers.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DATA_TYPE_D32")] D32 = 14
}
