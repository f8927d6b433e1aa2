/*
 * Buffer representation preference; binary is zero and so is the default.
 */
using System;

namespace Drarelix.Natrix.Object.Expressions;

[Flags]
public enum ArrayBufferAttributes
{
    PreferBinaryRepresentation = 0,
    PreferDecimalRepresentation = 1,
}
