/*
 * Passes a bound value to a ToggleButton binding as a plain bool; conversion back is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace PelbeTro.Plugin.Barcode.Converters
{
    /// <summary>Permet de convertir le binding du ToggleButton car il est nullable.</summary>
    public class NullableBoolToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value makes this unboxing cast throw, so the source must hold a bool.
            return (bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
