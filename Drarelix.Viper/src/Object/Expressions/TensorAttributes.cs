using System;

namespace Drarelix.Viper.Object.Expressions
{
    [Flags]
    public enum TensorAttributes
    {
        /// <summary>
        /// Zero, so a HasFlag test for this flag is always true; binary is simply the unset state.
        /// </summary>
        PreferBinaryRepresentation      = 0x00,
        PreferDecimalRepresentation     = 0x01,
        IrregularTimestamps             = 0x02,
        UseMlModelMemory                = 0x04, // Hint: place in memory shared with ML model instead of on stack
        QuantizationParameters          = 0x08, // Scale, offset or shift are set
        TimeCoded                       = 0x10, // Each item carries its own time stamp
        IsTableOrImage                  = 0x20, // Items form a table or an image rather than a signal
    }
}
