using System;

namespace Drarelix.Natrix.Object.Statements;

[Flags]
public enum FunctionCallAttributes
{
    /// <summary>
    /// Each flag is a separate bit, so they combine.
    /// </summary>
    None = 0,

    /// <summary>
    /// If an empty array buffer is encountered, the statement should break execution, but it should not be considered an error.
    /// </summary>
    BreakEmpty = 1 << 0,

    /// <summary>
    /// Do not apply any quantization concerns.
    /// </summary>
    NoQuantization = 1 << 1
}
