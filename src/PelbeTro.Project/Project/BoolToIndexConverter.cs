/*
 * Maps a bool to an index for bindings, true to 1 and false to 0; converting back, index 0 gives
 * false and any other int gives true.
 */
using System;
using System.Windows.Data;

namespace PelbeTro.Project
{
    public class BoolToIndexConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value == true) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int)value == 0) ? false : true;
        }
    }
}
