/*
 * Returns 70% of a double input, so 400 becomes 280; any other input, including null or a boxed
 * int, yields 0. The conversion is one-way, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace PelbeTro.Controls.Converters
{
    public class CentralHeightToWidthConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                return (double)value * .70;
            }
            return 0d;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
