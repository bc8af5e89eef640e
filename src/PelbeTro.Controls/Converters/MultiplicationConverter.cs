/*
 * Scales a bound double by a factor given as the string binding parameter, and divides by that
 * factor on the way back.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace PelbeTro.Controls.Converters
{
	public class MultiplicationConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter, CultureInfo culture)
		{
			// Invariant parsing reads "2.5" as 2.5 in any locale. A value of 4 then gives 10, and
			// ConvertBack turns 10 back into 4.
			var multiplier = Double.Parse((string)parameter, CultureInfo.InvariantCulture);
			return multiplier * (double)o;
		}

		public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
		{
			var divisor = Double.Parse((string)parameter, CultureInfo.InvariantCulture);
			return (double)o / divisor;
		}
	}
}
