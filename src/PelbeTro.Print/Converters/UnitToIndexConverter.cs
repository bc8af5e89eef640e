using System;
using System.Windows.Data;
using System.Globalization;

namespace PelbeTro.Print.Converters
{
	/// <summary>
	/// Converts a unit to index.
	/// </summary>
	class UnitToIndexConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value.If the method returns null, the valid null value is used.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Maps the unit text to a list index; an unknown unit falls back to index 0, which is
			// "cm".
			string unit = (string)value;
			switch (unit)
			{
				case "cm":
					return 0;
				case "inch":
					return 1;
				case "px":
					return 2;
			}

			return 0;
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Reverse of Convert; an index outside 0 to 2 falls back to "cm".
			int index = (int)value;
			switch (index)
			{
				case 0:
					return "cm";
				case 1:
					return "inch";
				case 2:
					return "px";
			}

			return "cm";
		}
	}
}
