/*
 * Maps a boolean validity flag to a background brush for data binding. False gives red and true
 * gives white, and conversion back from a brush is refused.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Plugin.Barcode.Converters
{
    /// <summary>
    /// Convertit un boolean IsCodeValid (d'une instance de Barcode) en couleur de background
    /// </summary>
    public class CodeValidToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed bool; null or any other type makes this unboxing cast throw.
            if (!(bool)value)
            {
                return Brushes.Red;
            }
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
