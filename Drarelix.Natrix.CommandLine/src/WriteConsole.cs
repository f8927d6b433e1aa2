/*
 * Console output categories as bit flags that can be combined, with Verbose and Debug as preset
 * combinations.
 */
using System;

namespace Drarelix.Natrix.CommandLine
{
    [Flags]
    public enum WriteConsole
    {
        None = 0,
        Memory = 1,
        Api = 2,
        Layers = 4,
        Summary = 8,
        IO = 16,
        Functions = 32,
        Constraints = 64,
        QParams = 128,
        Library = 256,
        Meta = 512,
        /// <summary>
        /// 671 = 512+128+16+8+4+2+1, so Functions, Constraints and Library are left out.
        /// </summary>
        Verbose = 671,
        /// <summary>
        /// 2^28 - 1 sets every bit defined above.
        /// </summary>
        Debug = 268435455,
    }
}
