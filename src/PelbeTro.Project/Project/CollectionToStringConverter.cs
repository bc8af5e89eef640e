/*
 * Joins a List<string> or List<double> into one separated string for display, and splits edited
 * text back into a List<string>. The separator is the first character of a string parameter, or
 * else a comma.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace PelbeTro.Project
{
    public class CollectionToStringConverter : System.Windows.Data.IValueConverter
    {
        private char _separator = ',';

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The chosen separator is stored in the field, so a later call without a parameter
            // reuses the last one given rather than the comma.
            _separator = (parameter is string) ? (parameter as string)[0] : _separator;
            string s = "";

            if (value is List<string>)
            {
                List<string> lst = value as List<string>;
                foreach (string v in lst)
                {
                    s += ((s.Length > 0) ? _separator.ToString() : "") + v;
                }

                // An empty string list shows as "<empty>", which ConvertBack drops again, giving
                // an empty list.
                return (s.Length > 0) ? s : "<empty>";
            }

            else if (value is List<double>)
            {
                List<double> lst = value as List<double>;

                foreach (double v in lst)
                {
                    // Commas in formatted numbers become dots, so 1,5 in a comma-decimal culture
                    // shows as 1.5 and does not collide with a comma separator.
                    s += ((s.Length > 0) ? _separator.ToString() : "") + (v.ToString()).Replace(',', '.');
                }

                return s;
            }

            else
                return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            _separator = (parameter is string) ? (parameter as string)[0] : _separator;
            string s = value as string;

            List<string> lst = new List<string>();
            foreach (string v in s.Split(_separator))
            {
                if (v != "<empty>")
                    lst.Add(v);
            }
            
            // Always a List<string>, even for text that came from a List<double>.
            return lst;
        }
    }
}
