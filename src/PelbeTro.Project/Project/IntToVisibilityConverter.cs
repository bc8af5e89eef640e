/*
 * Shows an element for a string longer than one character or a positive int, collapses it
 * otherwise, and shows it for any other value type.
 */
using System;
using System.Windows.Data;
using System.Windows;


namespace PelbeTro.Project
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                return (((string)value).Length > 1) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is int)
            {
                return ((int)value > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility has byte values with Visible as 0, so Visible maps back to 1.0 and Hidden
            // or Collapsed to 0.0.
            return (((byte)(Visibility)value) == 0) ? (double)1.0 : (double)0.0;
        }
    }
}
