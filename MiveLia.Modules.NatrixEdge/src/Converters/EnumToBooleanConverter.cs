/*
 * Maps a bound value to true when it equals the converter parameter, and maps a true state back to
 * that parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MiveLia.Modules.NatrixEdge.Converters
{
	public class EnumToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			return value.Equals(parameter); 
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// A false state returns DoNothing, so the source keeps the value some other option
			// set.
			if (!(bool)value)
				return System.Windows.Data.Binding.DoNothing;
			return parameter;
		}
	}
}
