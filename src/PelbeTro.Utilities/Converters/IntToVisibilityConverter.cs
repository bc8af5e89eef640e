using System;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Utilities.Converters
{
    /// <summary>
    /// Collapses the element when the bound int equals the parameter and shows it otherwise. For
    /// example, a count bound with parameter "0" hides the element at zero.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public sealed class IntToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, a non-int value or an empty int? all count as 0, so they match the default
            // target of 0 and collapse.
            int iValue = 0;

            if (value is int)
            {
                iValue = (int)value;
            }
            else if (value is int?)
            {
                int? nullableInt = (int?)value;
                iValue = nullableInt.HasValue ? nullableInt.Value : 0;
            }

            int iTarget = 0;

            if (parameter != null)
            {
                if (parameter is int)
                {
                    iTarget = (int)parameter;
                }
                else if (parameter is int?)
                {
                    int? nullableInt = (int?)parameter;
                    iTarget = nullableInt.HasValue ? nullableInt.Value : 0;
                }
                else if (parameter is string)
                {
                    // int.Parse throws FormatException for a non-numeric string and parses with
                    // the current culture, not the culture argument.
                    iTarget = int.Parse((string)parameter);
                }
            }

            return iValue == iTarget ? Visibility.Collapsed : Visibility.Visible;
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a TwoWay binding fails here.
            throw new NotSupportedException();
        }
    }
}
