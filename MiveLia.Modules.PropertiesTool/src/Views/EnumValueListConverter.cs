/*
 * WPF converter that turns an enum value into an array of all the values of its enum type, for
 * example as items for a list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace MiveLia.Modules.PropertiesTool.Views
{
    internal class EnumValueListConverter : IValueConverter
    {
        /// <summary>
        /// Holds one array per enum type, so Enum.GetValues runs only the first time each type is
        /// seen. The same array instance is then returned to every binding.
        /// </summary>
        private Dictionary<Type, Array> _cache = new Dictionary<Type, Array>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum e)
            {
                var type = value.GetType();

                if (_cache.TryGetValue(type, out var result))
                    return result;

                result = Enum.GetValues(type);
                _cache.Add(type, result);
                return result;
            }
            // Binding.DoNothing leaves the target's current value unchanged when the input is not
            // an enum, for example null.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
