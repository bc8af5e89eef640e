/*
 * Scales a double by the factor given as the converter parameter string and returns an int, then
 * divides by the same factor when converting back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelbeTro.Plugin.Barcode.Converters
{
    public class MultiplicationConverterInt : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // Invariant culture makes the dot the decimal separator whatever the UI culture is.
            Double doubleValue = Double.Parse((string)parameter, CultureInfo.InvariantCulture);
            // The cast truncates toward zero: parameter "0.5" with value 7.0 gives 3.5, returned
            // as 3.
            return (int)(doubleValue * (double)o);
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            Double doubleValue = Double.Parse((string)parameter, CultureInfo.InvariantCulture);
            return (double)o / doubleValue;
        }
    }
}
