/*
 * Formats a byte count for display. It chooses a unit by strict thresholds in steps of 1024,
 * converts through Unit.Convert, rounds to one decimal and appends a unit label from the string
 * table.
 */
namespace PelbeTro.Controls
{
    using System;
    using System.Text;
    using System.Windows.Data;
    using PelbeTro.Utilities;
    using PelbeTro.Utilities.Helpers;

    public class LengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed from its string form with the current culture rather than the
            // culture argument; non-numeric text throws FormatException.
            double val = double.Parse(value.ToString());
            string mult = StringTableHelper.GetString(typeof(LengthConverter), "str_o");

            string devise = "b";
            // The thresholds are strict: 1024 stays in bytes and 1025 moves to kb. Later checks
            // overwrite earlier ones, so the largest matching unit wins.
            if (val > 1024)
            {
                devise = "kb";
                mult = StringTableHelper.GetString(typeof(LengthConverter), "str_ko");
            }
            if (val > (1024 * 1024))
            {
                devise = "Mb";
                mult = StringTableHelper.GetString(typeof(LengthConverter), "str_Mo");
            }
            if (val > (1024 * 1024 * 1024))
            {
                devise = "Gb";
                mult = StringTableHelper.GetString(typeof(LengthConverter), "str_Go");
            }
            // The raw text gets an "o" suffix before it is handed to Unit.Convert with the chosen
            // unit code.
            double converted = Unit.Convert(value.ToString() + "o", devise);
            converted = System.Math.Round(converted, 1);
            return converted.ToString() + " " + mult;
        }

        /// <summary>
        /// Only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
