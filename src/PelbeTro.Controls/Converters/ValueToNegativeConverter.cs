/*
 * Negates boxed double and int values in both directions, since negating twice restores the
 * original; any other value, including null or a float, is returned unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace PelbeTro.Controls.Converters
{
	public class ValueToNegativeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
			{
				return -(double)value;
			}
			else if (value is int)
			{
				return -(int)value;
			}
			else
			{
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
			{
				return -(double)value;
			}
			else if (value is int)
			{
				return -(int)value;
			}
			else
			{
				return value;
			}
		}
	}
}
