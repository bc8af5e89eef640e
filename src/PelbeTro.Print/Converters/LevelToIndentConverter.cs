/*
 * Converts an integer nesting level into a left-only margin for WPF bindings; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Print.Converters
{
	/// <summary>
	/// LevelToIndentConverter class implementation.
	/// </summary>
	public class LevelToIndentConverter : IValueConverter
	{
		#region Constants
		private const double c_IndentSize = 6d;
		#endregion

		#region IValueConverter Members

		public object Convert(object o, Type type, object parameter, CultureInfo culture)
		{
			// Each level adds 6 units of left margin, so level 3 gives Thickness(18,0,0,0); the
			// bound value must be a boxed int or the cast throws.
			return new Thickness((int)o * c_IndentSize, 0, 0, 0);
		}

		public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion IValueConverter Members
	}
}
