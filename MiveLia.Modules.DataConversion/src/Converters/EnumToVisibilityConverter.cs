/*
 * Shows an element only when the bound value equals the converter parameter and collapses it
 * otherwise. object.Equals accepts null on either side. The conversion is one-way, because
 * ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MiveLia.Modules.DataConversion.Converters;

class EnumToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return object.Equals(value, parameter) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
