/*
 * Function flags that combine bitwise; None, CanFail, Public, Init and Destructor use the same
 * numbers as the func_attrib enum HFileWriter emits, and ImplementationOptional has no C
 * counterpart.
 */
using System;

namespace Drarelix.Viper.Object.Functions
{
    [Flags]
    public enum FunctionAttributes
    {
        None                     = 0x00,
        CanFail                  = 0x01,
        Public                   = 0x02,
        Init                     = 0x04,
        Destructor               = 0x08,
        ImplementationOptional   = 0x10,
    }
}
