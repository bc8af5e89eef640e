/*
 * Converts between a bound value and Visibility: Convert shows the element only when the value's
 * text matches the converter parameter, and ConvertBack turns Visible back into the enum member
 * named by that parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Utilities.Converters
{
  public class EnumToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType
      , object parameter, CultureInfo culture)
    {
      if (value == null || parameter == null)
        return Visibility.Collapsed;

      string checkValue = value.ToString();
      string targetValue = parameter.ToString();

      // The match is invariant and ignores case, so an enum value Edit with the parameter "edit"
      // gives Visible, and anything else gives Collapsed.
      return checkValue.Equals(targetValue,
            StringComparison.InvariantCultureIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType
      , object parameter, CultureInfo culture)
    {
      if (value == null || parameter == null)
        return null;

      if (targetType.IsGenericType &&
              !targetType.IsGenericTypeDefinition &&
          targetType.GetGenericTypeDefinition() == (typeof(Nullable<>)))
      {
        // A Nullable<T> target is reduced to T, because Enum.Parse needs the enum type itself.
        targetType = targetType.GetGenericArguments()[0];
      }

      bool useTheSelectedValue = (((Visibility)value) == Visibility.Visible);
      string targetValue = parameter.ToString();

      // Hidden or Collapsed give null, and a parameter that names no member makes Enum.Parse
      // throw.
      if (useTheSelectedValue)
      {
        return Enum.Parse(targetType, targetValue, true);
      }
      return null;
    }
  }
}
