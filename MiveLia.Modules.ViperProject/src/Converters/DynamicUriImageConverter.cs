/*
 * Turns a URI string into a BitmapImage whose pixels come from a stream that ResourceHelper opens
 * for that URI. Values that are not strings yield null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MiveLia.Modules.ViperProject.Converters;
public class DynamicUriImageConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is string url)
		{
			var image = new BitmapImage();

			// The using declaration disposes the stream when the method returns. That works
			// because the OnLoad cache option makes EndInit read the whole stream into memory
			// first.
			using var stream = ResourceHelper.LoadResourceFromUri(new Uri(url));

			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = stream;
			image.EndInit();

			return image;
		}

		return null;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
