/*
 * WPF converter that inverts a boolean into Visibility: true collapses the element, and false or
 * null shows it. ConvertBack maps Visible to false and anything else to true.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Globalization;


namespace PelbeTro.Print.Converters
{
    public class NotBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is Boolean?)
            {
                bool? isChecked = (bool?)value;
                if (isChecked.HasValue)
                    return isChecked.Value == true ? Visibility.Collapsed : Visibility.Visible;

                return Visibility.Visible;
            }
            else
            {
                // Reached only for a non-null value that is not a boxed bool, so this cast throws
                // InvalidCastException.
                bool isChecked = (bool)value;

                return isChecked == true ? Visibility.Collapsed : Visibility.Visible;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (((Visibility)value == Visibility.Visible) ? (byte)0 : (byte)1) == (byte)1;
        }
    }
}
