/*
 * Build output flags: Preprocessor 1, Network 2, QuantizedNetwork 0x12 (the network bit plus
 * 0x10), and the combined values 3 and 0x13.
 */
using System;

namespace Brirotra.Natrix.Project
{
    [Flags]
    public enum BuildTarget
    {
        PreprocessorAndNetwork = Preprocessor | Network,
        Preprocessor = 1,
        Network = 2,
        QuantizedMask = 0x10,
        PreprocessorAndQuantizedNetwork = Preprocessor | QuantizedMask | QuantizedNetwork,
        QuantizedNetwork = Network | QuantizedMask,
    }
}
