/*
 * Loads the image file of an ImageSession into a frozen BitmapImage for display. Any load error is
 * written to the console and turned into a null result. Values that are not sessions also yield
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MiveLia.Track.Entity;

namespace MiveLia.Modules.ViperProject.Converters;
public class ImageSessionToBitmapConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is MiveLia.Track.Entity.ImageSession session)
		{
			var path = session.ImagePath.Path;

			try
			{
				var image = new BitmapImage();

				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				// UriKind.Absolute makes a relative path throw here. The catch below turns that
				// into a null result.
				image.UriSource = new Uri(path, UriKind.Absolute);
				image.EndInit();

				// Freezing makes the bitmap read-only, so it can be used from threads other than
				// the one that created it.
				image.Freeze();

				return image;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error loading image: " + ex.Message);
			}
		}

		return null;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
