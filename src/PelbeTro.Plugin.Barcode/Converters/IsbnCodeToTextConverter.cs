/*
 * One-way WPF value converter that shows a bound value as a label by putting "ISBN " before its
 * string form, so 9780306406157 displays as "ISBN 9780306406157".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelbeTro.Plugin.Barcode.Converters
{
    public class IsbnCodeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "ISBN " + value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
