/*
 * Turns a bound value into true only when it equals TrueValue, and writes TrueValue or FalseValue
 * back for a true or false state.
 */
using System;
using System.Windows.Data;

namespace MiveLia.Modules.NatrixEdge.Converters
{
	class ObjectEqualsToBooleanConverter : IValueConverter
	{
		public object TrueValue { get; set; }
		public object FalseValue { get; set; }

		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// FalseValue plays no part here, so any value other than TrueValue, FalseValue
			// included, converts to false.
			return Equals(TrueValue, value);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (Equals(value, true)) return this.TrueValue;
			if (Equals(value, false)) return this.FalseValue;
			// Null or any non-boolean leaves the source unchanged.
			return System.Windows.Data.Binding.DoNothing;
		}
	}
}
