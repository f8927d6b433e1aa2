using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// Gets the type of value described by this contract.
    /// </summary>
    public ParameterValueType ValueType { get; init; }

    /// <summary>
    /// Only records nested in this type can call this constructor, so the set of contract kinds is
    /// closed and the switches below can list every one of them.
    /// </summary>
    private ParameterValueContract(ParameterValueType valueType)
    {
        // Each nested record passes its own kind. For every known kind, FromValueType(x).ValueType
        // therefore equals x.
        ValueType = valueType;
    }

    /// <summary>
    /// Constructs an instance of this type with the given value type and default options and boundaries.
    /// </summary>
    /// <param name="valueType">The value type.</param>
    /// <returns>An instance with the given value type.</returns>
    public static ParameterValueContract FromValueType(ParameterValueType valueType) => valueType switch
    {
        ParameterValueType.Tensor => Tensor.Default,
        ParameterValueType.Integer => Integer.Default,
        ParameterValueType.Real => Real.Default,
        ParameterValueType.Boolean => Boolean.Default,
        ParameterValueType.Shape => Shape.Default,
        ParameterValueType.String => String.Default,
        ParameterValueType.FileReference => FileReference.Default,
        ParameterValueType.DirectoryReference => DirectoryReference.Default,
        ParameterValueType.Regularizer => Regularizer.Default,
        _ => new Unknown()
    };

    /// <summary>
    /// Gets the default value of this type of parameter.
    /// </summary>
    /// <returns>The default value of the contract.</returns>
    public object? GetDefaultValue() => this switch
    {
        Boolean { DefaultValue: var dv, Options: _ } => dv,
        Real { DefaultValue: var dv, MinValue: _, MaxValue: _, Options: _ } => dv,
        Integer { DefaultValue: var dv, MinValue: _, MaxValue: _, Options: _ } => dv,
        Regularizer { DefaultValue: var dv } => dv,
        Shape { DefaultValue: var dv, Options: _ } => dv,
        String { DefaultValue: var dv, Options: _ } => dv,
        Tensor => null,
        FileReference => null,
        DirectoryReference => null,
        Unknown => null,
        _ => throw new ArgumentException()
    };

    /// <summary>
    /// Tries to get the option display name for the given value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="displayName">The display name.</param>
    /// <returns>True if a display name was found.</returns>
    public bool TryGetOptionDisplayName(object? value, [MaybeNullWhen(false)] out string displayName)
    {
        // A value of the wrong runtime type falls to the last arm and gives false, for example a
        // float against a Real contract. Real matches exactly here, and null Options
        // short-circuits the whole chain to null.
        displayName = this switch
        {
            Boolean b when value is bool v => b.Options?.Options.FirstOrDefault(o => o.Value == v).DisplayName,
            Real r when value is double v => r.Options?.Options.FirstOrDefault(o => o.Value == v).DisplayName,
            Integer i when value is int v => i.Options?.Options.FirstOrDefault(o => o.Value == v).DisplayName,
            Shape s when value is Brirotra.Shape v => s.Options?.Options.FirstOrDefault(o => o.Value == v).DisplayName,
            String s when value is null or string => s.Options?.Options.FirstOrDefault(o => o.Value == (string?)value).DisplayName,
            _ => null
        };
        // An option whose DisplayName is null counts as not found.
        return displayName is not null;
    }

    /// <summary>
    /// Get the first option value.
    /// </summary>
    /// <param name="value">The first value.</param>
    /// <returns>True if an option value was retrieved.</returns>
    public bool TryGetFirstOptionValue(out object? value)
    {
        (value, bool found) = this switch
        {
            Boolean { Options.Options: IImmutableList<ValueOption<bool>> options } when options.Count > 0 =>
                ((object?)options[0].Value, true),
            Real { Options.Options: IImmutableList<ValueOption<double>> options } when options.Count > 0 =>
                ((object?)options[0].Value, true),
            Integer { Options.Options: IImmutableList<ValueOption<int>> options } when options.Count > 0 =>
                ((object?)options[0].Value, true),
            Shape { Options.Options: IImmutableList<ValueOption<Brirotra.Shape>> options } when options.Count > 0 =>
                ((object?)options[0].Value, true),
            String { Options.Options: IImmutableList<ValueOption<string>> options } when options.Count > 0 =>
                ((object?)options[0].Value, true),
            _ => ((object?)null, false)
        };
        // A String option may itself hold null while found is true, so callers must test the
        // return value, not value. Kinds without options, and empty option lists, return false.
        return found;
    }

    /// <summary>
    /// Checks to see if the given object is valid within this contract.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value was valid.</returns>
    public bool IsValid(object? value) => this switch
    {
        Boolean b when value is bool v => IsBooleanValid(b, v),
        Real r when value is double v => IsRealValid(r, v),
        FileReference when value is null or string => true,
        DirectoryReference when value is null or string => true,
        Integer i when value is int v => IsIntegerValid(i, v),
        Regularizer when value is null or Model.Regularizer => true,
        Shape s when value is null => IsShapeValid(s, value: null),
        Shape s when value is Brirotra.Shape v => IsShapeValid(s, v),
        String s when value is null => IsStringValid(s, value: null),
        String s when value is string v => IsStringValid(s, v),
        Tensor when value is null or Drarelix.Viper.Object.Expressions.ITensor => true,
        Unknown => true,
        _ => false
    };

    /// <summary>
    /// Checks to see if the given value is valid within the given Boolean contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="value">The value.</param>
    /// <returns>True if the value was valid.</returns>
    public static bool IsBooleanValid(Boolean contract, bool value) =>
        // If no options, any value is fine.
        contract.Options is null ||
        contract.Options.Options.Any(o => o.Value == value);

    /// <summary>
    /// Checks to see if the given value is valid within the given Real contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="value">The value.</param>
    /// <returns>True if the value was valid.</returns>
    public static bool IsRealValid(Real contract, double value)
    {
        // Both limits are inclusive: with MinValue 0 and MaxValue 1, both 0 and 1 pass and 1.5
        // fails. Limits are checked before options, so an option outside them is still rejected.
        // NaN fails no comparison, so it passes the limits and is rejected only when options
        // exist. Because double.Epsilon is the smallest positive double, the option test below
        // holds only when the difference is exactly zero.
        if (contract.MinValue.HasValue && value < contract.MinValue) return false;
        if (contract.MaxValue.HasValue && value > contract.MaxValue) return false;

        // If no options, any value is fine.
        return contract.Options is null || contract.Options.Options.Any(o => Math.Abs(o.Value - value) < double.Epsilon);
    }

    /// <summary>
    /// Checks to see if the given value is valid within the given Integer contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="value">The value.</param>
    /// <returns>True if the value was valid.</returns>
    public static bool IsIntegerValid(Integer contract, int value)
    {
        // Limits are inclusive and are checked before options. An option value outside
        // MinValue..MaxValue can therefore never be valid.
        if (contract.MinValue.HasValue && value < contract.MinValue) return false;
        if (contract.MaxValue.HasValue && value > contract.MaxValue) return false;

        // If no options, any value is fine.
        return contract.Options is null || contract.Options.Options.Any(o => o.Value == value);
    }

    /// <summary>
    /// Checks to see if the given value is valid within the given Shape contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="value">The value.</param>
    /// <returns>True if the value was valid.</returns>
    public static bool IsShapeValid(Shape contract, Brirotra.Shape? value) =>
        // If no options, any value is fine.
        contract.Options is null || contract.Options.Options.Any(o => o.Value == value);

    /// <summary>
    /// Checks to see if the given value is valid within the given String contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="value">The value.</param>
    /// <returns>True if the value was valid.</returns>
    public static bool IsStringValid(String contract, string? value) =>
        // If no options, any value is fine.
        contract.Options is null || contract.Options.Options.Any(o => o.Value == value);

    //
    // Equivalency

    /// <summary>
    /// Determines whether the given contract is equivalent to this one.
    /// </summary>
    /// <param name="other">The other contract.</param>
    /// <returns>True if the contract are equivalent.</returns>
    public bool IsEquivalentTo(ParameterValueContract other)
    {
        // Record equality compares every member, including ValueType and Options, so identical
        // contracts return early. Kinds without options, such as FileReference, are equivalent
        // only through this check.
        if (this == other) return true;

        // The with copy gives rhs the options of lhs, so == compares every other member (default,
        // limits, IsPassword) and leaves the options to AreEquivalent. Pairs of different kinds,
        // and Regularizer or Tensor pairs that failed the check above, return false.
        return (this, other) switch
        {
            (Boolean lhs, Boolean rhs) => lhs == rhs with { Options = lhs.Options } &&
                ValueOptions<bool>.AreEquivalent(lhs.Options, rhs.Options),
            (Real lhs, Real rhs) => lhs == rhs with { Options = lhs.Options } &&
                ValueOptions<double>.AreEquivalent(lhs.Options, rhs.Options),
            (Integer lhs, Integer rhs) => lhs == rhs with { Options = lhs.Options } &&
                ValueOptions<int>.AreEquivalent(lhs.Options, rhs.Options),
            (Shape lhs, Shape rhs) => lhs == rhs with { Options = lhs.Options } &&
                ValueOptions<Brirotra.Shape>.AreEquivalent(lhs.Options, rhs.Options),
            (String lhs, String rhs) => lhs == rhs with { Options = lhs.Options } &&
                ValueOptions<string>.AreEquivalent(lhs.Options, rhs.Options),
            _ => false
        };
    }
}
