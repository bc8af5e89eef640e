/*
 * Exposes a bound Photo's ImageSource for one-way bindings; ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;

using PelbeTro.Photos;

namespace PelbeTro.Controls.Converters
{
	public class PhotoToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			// Any non-null value must be a Photo, or this cast throws.
			return ((Photo)value).ImageSource;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
