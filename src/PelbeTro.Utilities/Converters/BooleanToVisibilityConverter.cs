using System;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Utilities.Converters
{
    /// <summary>
    /// A true parameter inverts the mapping, so true becomes Collapsed and false becomes Visible.
    /// Without a parameter, true shows and false collapses. Hidden is never produced.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BooleanToVisibilityConverter : IValueConverter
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
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-bool values count as false, so they collapse unless the parameter
            // inverts the mapping.
            bool bValue = false;

            if (value is bool)
            {
                bValue = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullableBool = (bool?)value;
                bValue = nullableBool.HasValue ? nullableBool.Value : false;
            }

            bool bParam = false;

            if (parameter != null)
            {
                if (parameter is bool)
                {
                    bParam = (bool)parameter;
                }
                else if (parameter is bool?)
                {
                    bool? nullableBool = (bool?)parameter;
                    bParam = nullableBool.HasValue ? nullableBool.Value : false;
                }
                else if (parameter is string)
                {
                    // bool.Parse accepts "true" or "false" in any case with surrounding
                    // whitespace, and throws FormatException on anything else, for example "1".
                    bParam = bool.Parse((string)parameter);
                }
            }

            if (bParam)
            {
                return bValue ? Visibility.Collapsed : Visibility.Visible;
            }

            return bValue ? Visibility.Visible : Visibility.Collapsed;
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
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be read the same way as in Convert so that a TwoWay binding
            // round-trips.
            bool bParam = false;

            if (parameter != null)
            {
                if (parameter is bool)
                {
                    bParam = (bool)parameter;
                }
                else if (parameter is bool?)
                {
                    bool? nullableBool = (bool?)parameter;
                    bParam = nullableBool.HasValue ? nullableBool.Value : false;
                }
                else if (parameter is string)
                {
                    bParam = bool.Parse((string)parameter);
                }
            }

            if (bParam)
            {
                // Hidden counts as not Visible, so it maps back like Collapsed; a non-Visibility
                // value always yields false.
                return (value is Visibility && (Visibility)value != Visibility.Visible);
            }
            else
            {
                return (value is Visibility && (Visibility)value == Visibility.Visible);
            }
        }
    }
}
