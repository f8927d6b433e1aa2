/*
 * Element types packed into one byte. The high nibble is the encoding and the low nibble the byte
 * size; e.g. Int16 = 0x22 is two bytes and UInt64 = 0x78 is eight. HFileWriter emits each one as a
 * DRARELIX_TYPES_ macro.
 */
using Brirotra;
using System;
using System.Collections.Immutable;

namespace Drarelix.Viper.Object
{
    public enum ImValueType
    {
        None      = 0x00,

        Float32   = 0x14,
        Float64   = 0x18,
        
        Int8      = 0x21,
        Int16     = 0x22,
        Int32     = 0x24,
        Int64     = 0x28,

        UInt8     = 0x71,
        UInt16    = 0x72,
        UInt32    = 0x74,
        UInt64    = 0x78,

        Q7        = 0x31,
        Q15       = 0x32,
        Q31       = 0x34,

        D8        = 0x61,
        D16       = 0x62,
        D32       = 0x64,

        Bool      = 0x41,
        String    = 0x54
    }
}
