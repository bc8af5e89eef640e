/*
 * Value converter for one-way bindings that divides a double by the number given as the
 * ConverterParameter string.
 */
using System;
using System.Windows.Data;

namespace PelbeTro.Controls
{
    public class ZoomSliderHeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parsed with the current culture, not the culture argument; a value of 300 with
            // parameter "4" gives 75.
            double delta = double.Parse(parameter as string);
            return (double)value / delta;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
