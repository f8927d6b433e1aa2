/*
 * Maps parameter value types to CLR types and coerces loosely typed values, such as text or
 * numbers of another kind, into the type a parameter expects. When no conversion applies, it falls
 * back to the type's default value.
 */
using System.Globalization;
using Brirotra;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Model.Extensions;

public static class ParameterValueTypeExtensions
{
    /// <summary>
    /// File and directory references are both carried as plain strings, and Unknown as object; an
    /// enum value not listed here throws.
    /// </summary>
    public static Type GetCliType(this ParameterValueType connectorType) => connectorType switch
    {
        ParameterValueType.Tensor => typeof(ITensor),
        ParameterValueType.Integer => typeof(int),
        ParameterValueType.Real => typeof(double),
        ParameterValueType.Boolean => typeof(bool),
        ParameterValueType.Shape => typeof(Shape),
        ParameterValueType.String => typeof(string),
        ParameterValueType.FileReference => typeof(string),
        ParameterValueType.DirectoryReference => typeof(string),
        ParameterValueType.Regularizer => typeof(Regularizer),
        ParameterValueType.Unknown => typeof(object),
        _ => throw new ArgumentOutOfRangeException(nameof(connectorType), connectorType, null),
    };

    public static object ConvertValue(this ParameterValueType valueType, object? value)
    {
        if (valueType.GetCliType() == value?.GetType())
        {
            return value; // Fast path for ideal case
        }

        // Only these value kinds, or null, get past this point; any other type throws before
        // conversion is attempted.
        if (value is not (int or double or bool or string or Shape or Regularizer or ITensor or null))
        {
            throw new NotImplementedException($"Converting from ${value.GetType()} not supported");
        }

        // Numbers convert with rounding, so 2.5 becomes Integer 2 and true becomes 1. Text is
        // parsed with the invariant culture, so "1.5" gives Real 1.5 but fails as Integer. A
        // failed parse or an unlisted pairing, such as a string for a Tensor parameter, returns
        // the contract default for the type rather than throwing.
        return valueType switch
        {
            ParameterValueType.Integer when value is double or bool => Convert.ToInt32(value),
            ParameterValueType.Integer when value is string sInt && int.TryParse(sInt, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) => i,
            ParameterValueType.Real when value is int or bool => Convert.ToDouble(value),
            ParameterValueType.Real when value is string sDbl && double.TryParse(sDbl, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d,
            ParameterValueType.Boolean when value is string sBl && bool.TryParse(sBl, out var b) => b,
            ParameterValueType.Boolean when value is int or double => Convert.ToBoolean(value),
            ParameterValueType.String or ParameterValueType.FileReference or ParameterValueType.DirectoryReference => value?.ToString(),
            ParameterValueType.Shape when value is string sShape && Shape.TryParse(sShape, out var shape) => shape,
            _ => ParameterValueContract.FromValueType(valueType).GetDefaultValue()
        };
    }
}
