/*
 * Builds a symmetric margin from two bound doubles and splits it back again. The first value sets
 * left and right, and the second sets top and bottom.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Plugin.Barcode.Converters
{
    /// <summary>
    /// Converter used to create the margin from left and top
    /// </summary>
    internal class DoublesToQuietZoneConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double left = (double)values[0];
            double top = (double)values[1];
            // Example: values 10 and 5 give Thickness(10, 5, 10, 5). Both inputs must be boxed
            // doubles, or the casts throw.
            return new Thickness(left, top, left, top);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness _value = (Thickness)value;
            // Only Left and Top come back, in the order Convert reads them, so Right and Bottom
            // are dropped.
            return new object[] { _value.Left, _value.Top };
        }
    }

    
}
