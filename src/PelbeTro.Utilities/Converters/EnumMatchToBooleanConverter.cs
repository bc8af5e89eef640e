/*
 * Lets several boolean bindings share one enum property. Convert is true when the bound value's
 * name matches the parameter text, ignoring case. ConvertBack parses the parameter into targetType
 * only when the incoming bool is true.
 */
using System;
using System.Windows.Data;

namespace PelbeTro.Utilities.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            string enumString = value.ToString();
            string expectedString = parameter.ToString();

            return enumString.Equals(expectedString, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;

            // The cast throws if value is not a bool. A false value yields null instead of a
            // parsed enum.
            bool useValue = (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            return null;
        }
    }
}
