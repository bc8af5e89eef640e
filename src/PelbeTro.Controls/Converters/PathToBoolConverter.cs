/*
 * Turns a bound string into a bool that says whether FileHelper.IsValidDirectoryPath accepts it,
 * for one-way bindings only, since ConvertBack throws NotSupportedException.
 */
using System;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls.Converters
{
	[System.Windows.Data.ValueConversion(typeof(string), typeof(bool))]
	public class PathToBoolConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a string reaches the helper as null.
			return FileHelper.IsValidDirectoryPath(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
