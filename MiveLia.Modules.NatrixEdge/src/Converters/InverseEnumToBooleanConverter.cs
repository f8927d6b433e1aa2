/*
 * Negated form of the enum-to-boolean mapping: it yields true when the value differs from the
 * parameter, and a false state writes the parameter back.
 */
using System;

namespace MiveLia.Modules.NatrixEdge.Converters
{
	public class InverseEnumToBooleanConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
		System.Globalization.CultureInfo culture)
		{
			return !value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// A true state names no single value to store, so nothing is written.
			if ((bool)value)
				return System.Windows.Data.Binding.DoNothing;
			return parameter;
		}
	}
}
