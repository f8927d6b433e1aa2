/*
 * Gives true when the bound string equals the string parameter; on the way back it writes the
 * parameter when true and leaves the source unchanged when false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiveLia.Modules.ViperProject.Converters;

public class StringToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is String str && str == parameter as string;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        (bool)value ? parameter as string : Binding.DoNothing;
}
