/*
 * Shows an element only when the bound value equals the Visible enum, or only when it differs if
 * Inverted is set.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MiveLia.Modules.NatrixEdge.Converters
{
	class EnumToVisibilityConverter : IValueConverter
	{
		public bool Inverted { get; set; }
		public Enum Visible { get; set; }
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (Inverted)
			{
				return Equals(value, Visible) ? Visibility.Hidden : Visibility.Visible;
			}

			// This returns Hidden rather than Collapsed, so a non-matching element still takes up
			// its layout space.
			return Equals(value, Visible) ? Visibility.Visible : Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (!value.Equals(true))
				return System.Windows.Data.Binding.DoNothing;
			return parameter;
		}
	}
}
