/*
 * Maps an enum-bound value to a boolean by comparing it with the converter parameter. Converting
 * back writes the parameter when true and returns Binding.DoNothing when false, so clearing leaves
 * the source unchanged.
 */
using System.Globalization;
using System.Windows.Data;

namespace MiveLia.Modules.DataConversion.Converters;

public class EnumToBooleanConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value.Equals(parameter);
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool)value ? parameter : Binding.DoNothing;
    }
}
