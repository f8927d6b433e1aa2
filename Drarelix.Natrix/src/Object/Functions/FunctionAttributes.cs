/*
 * Combinable function flags for can fail, public and init, with None as zero.
 */
using System;

namespace Drarelix.Natrix.Object.Functions;

[Flags]
public enum FunctionAttributes
{
    None = 0,
    CanFail = 1,
    Public = 2,
    Init = 4
}
