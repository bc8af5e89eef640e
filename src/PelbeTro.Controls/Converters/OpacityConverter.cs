/*
 * Two one-way binding converters that both throw on ConvertBack. One maps a mouse-over flag to one
 * of two shared opacity values; the other multiplies two doubles and divides by an optional
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Controls.Converters
{
    public class OpacityConverter : IValueConverter
    {
        /// <summary>
        /// These are static, so every instance and binding shares them; with both at 1.0, either
        /// input gives the same result until they are reassigned.
        /// </summary>
        public static double MouseOnOpacity = 1.0;

        public static double MouseOffOpacity = 1.0;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isMouseOver = (bool)value;
            if (isMouseOver)
            {
                return MouseOnOpacity;
            }
            return MouseOffOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    public class MulDivConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var capture = (double)values[0];
            var width = (double)values[1];
            double div = 1.0;
            if (parameter != null)
            {
                if (parameter is double)
                {
                    div = (double)parameter;
                }
                else if (parameter is string)
                {
                    // This is parsed with the current culture, so a parameter such as "2.5"
                    // depends on the decimal separator in use.
                    div = double.Parse((string)parameter);
                }
            }
            // Example: values 0.5 and 200 with parameter "2" give 0.5 × 200 / 2 = 50; without a
            // parameter the divisor stays 1.
            return (capture * width) / div;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
