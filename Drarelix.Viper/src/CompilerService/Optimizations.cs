/*
 * Compiler optimization flags; Default and BatchNormalizationRemoval share value 1, so they are
 * the same flag.
 */
using System;

namespace Drarelix.Viper.CompilerService
{
    [Flags]
    public enum Optimizations
    {
        None      = 0,
        Default   = 1,

        BatchNormalizationRemoval = 1,
    }
    
    
}
