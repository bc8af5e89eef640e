/*
 * Translates BearerBarStyle values to display labels from a string table for WPF bindings, and
 * turns labels back into values. Convert caches every value it sees in two static maps.
 * ConvertBack can only map labels that Convert has already produced in this process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using Neodynamic.WPF;

namespace PelbeTro.Plugin.Barcode.Converters
{
    public class BearerBarStyleConverter : IValueConverter
    {
        #region Members

        /// <summary>
        /// Shared by every converter instance and filled only by Convert, with one entry per enum
        /// value.
        /// </summary>
        private static Dictionary<BearerBarStyle, string> _enum_string = new Dictionary<BearerBarStyle, string>();

        private static Dictionary<string, BearerBarStyle> _string_enum = new Dictionary<string, BearerBarStyle>();

        #endregion Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // cast
            string strEnum = value.ToString();
            if (String.IsNullOrEmpty(strEnum))
            {
                return strEnum;
            }

            // get string
            string str = StringTableHelper.GetString(GetType(), strEnum);
            // With no table entry, the enum's own name becomes the label.
            if (String.IsNullOrEmpty(str))
            {
                str = value.ToString();
            }

            // init dictionnaries
            if (!_enum_string.ContainsKey((BearerBarStyle)value))
            {
                // The cast requires value to be a boxed BearerBarStyle; the reverse entry lets
                // ConvertBack recover the value from its label.
                _enum_string.Add((BearerBarStyle)value, str);
                _string_enum.Add(str, (BearerBarStyle)value);
            }

            // all's ok
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
             if (value == null)
             {
                 return null;
             }
            // cast
            string str = (string)value;

            if ( _string_enum.ContainsKey(str) )
            {
                return _string_enum[str];
            }

            // Labels that Convert never produced fall back to None.
            return BearerBarStyle.None;
        }
    }
}
