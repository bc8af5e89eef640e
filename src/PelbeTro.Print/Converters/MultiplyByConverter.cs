/*
 * WPF converter that multiplies a bound double by factors from the ConverterParameter, returning a
 * Thickness for four factors or a double for one.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;


namespace PelbeTro.Print.Converters
{
    public class MultiplyByConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            string[] paramValues = ((string)parameter).Split(".".ToCharArray());
            if (paramValues.Length == 4)
            {
                return new Thickness(
                    double.Parse(paramValues[0]) * val,
                    double.Parse(paramValues[1]) * val,
                    double.Parse(paramValues[2]) * val,
                    double.Parse(paramValues[3]) * val);
            }
            else if (paramValues.Length == 1)
            {
                return double.Parse(paramValues[0]) * val;
            }
            return null;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
