/*
 * Parameter flags where Reference is Input|Output (3) and Handle adds 0x04 to give 7, matching the
 * C param_attrib values.
 */
using System;

namespace Drarelix.Viper.Object.Functions
{
    [Flags]
    public enum ParameterAttributes
    {
        None         = 0x00,
        Input        = 0x01,
        Output       = 0x02,
        Reference    = Input | Output,
        Handle       = 0x04 | Reference
    }
}
