/*
 * Maps a bound value to one of two settable brushes. The default is white for true and black for
 * anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace MiveLia.Modules.ViperProject.Converters;
public class BooleanToBrushConverter : IValueConverter
{
	public Brush TrueBrush { get; set; } = new SolidColorBrush(Colors.White);
	public Brush FalseBrush { get; set; } = new SolidColorBrush(Colors.Black);


	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Equals(value, true) matches only a boxed bool true. Null, false or any other type, such
		// as the string "True", gets FalseBrush.
		return Equals(value, true) ? TrueBrush : FalseBrush;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
