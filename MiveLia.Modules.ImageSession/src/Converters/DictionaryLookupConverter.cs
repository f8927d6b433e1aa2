/*
 * Multi-binding converter that looks up a key in a dictionary and returns the entry as text. The
 * dictionary is the first value that implements IDictionary and the key is the first value that
 * does not, so their order in the binding does not matter.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiveLia.Modules.ImageSession.Converters;

internal class DictionaryLookupConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        IDictionary? dictionary = values.OfType<IDictionary>().FirstOrDefault();
        object? key = values.FirstOrDefault(x => x is not IDictionary);

        if (dictionary != null && key != null)
        {
            if (dictionary.Contains(key))
            {
                return dictionary[key].ToString();
            }
        }

        // A null key, an absent dictionary or a missing entry yields UnsetValue, so the binding
        // falls back.
        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
