using System;

namespace Drarelix.Viper.Model.HardwareDevices.Boards
{
    /// <summary>
    /// A value of an option.
    /// </summary>
    public abstract record OptionValue(int OptionId);

    /// <summary>
    /// An option value of an integer option.
    /// </summary>
    public sealed record OptionValueInt(int OptionId, int Value)
        : OptionValue(OptionId);

    /// <summary>
    /// An option value of a floating-point option.
    /// </summary>
    public sealed record OptionValueFloat(int OptionId, float Value)
        : OptionValue(OptionId);

    /// <summary>
    /// An option value of a boolean option.
    /// </summary>
    public sealed record OptionValueBool(int OptionId, bool Value)
        : OptionValue(OptionId);
        
    /// <summary>
    /// An option value of a string option.
    /// </summary>
    public sealed record OptionValueString(int OptionId, string Value)
        : OptionValue(OptionId);
        
    /// <summary>
    /// An option value of a one-of option, given as the index of the chosen alternative.
    /// </summary>
    public sealed record OptionValueOneOf(int OptionId, int Index)
        : OptionValue(OptionId);
}
