using System;

namespace Drarelix.Natrix.Object.Functions;

[Flags]
public enum ParameterAttributes
{
    /// <summary>
    /// Not an input or an output.
    /// </summary>
    None = 0,

    /// <summary>
    /// Is an input.
    /// </summary>
    Input = 1,

    /// <summary>
    /// Is an output
    /// </summary>
    Output = 2,

    /// <summary>
    /// Is both an input and an output
    /// </summary>
    Reference = 3,

    /// <summary>
    /// Is both an input and an output, and no reference needs to be created.
    /// </summary>
    Handle = 7
}
