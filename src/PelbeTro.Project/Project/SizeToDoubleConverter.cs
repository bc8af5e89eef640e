/*
 * Exposes one dimension of a Size, chosen by the parameter "Width" or "Height", as a double, and
 * rebuilds the Size when edited text comes back. The last Size seen by Convert is kept in the
 * instance, so ConvertBack changes only the chosen dimension of it.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PelbeTro.Project
{
    public class SizeToDoubleConverter : System.Windows.Data.IValueConverter
    {
        private Size _currentsize;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d = 0.0;
            string s = parameter as string;

            if (value is Size)
            {
                _currentsize = (Size)value;

                if (s == "Width") d = _currentsize.Width;
                else if (s == "Height") d = _currentsize.Height;
            }

            return d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = parameter as string;
            // Commas become dots before parsing with the invariant culture, so either a dot or a
            // comma is read as the decimal mark.
            double d = double.Parse(((string)value).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

            // With a stored 100 x 50 size, parameter "Height" and text "7,5", the result is 100 x
            // 7.5; any other parameter returns the stored size unchanged.
            if (s == "Width") _currentsize.Width = d;
            else if (s == "Height") _currentsize.Height = d;

            return _currentsize;
        }
    }
}
