/*
 * Converts between an enum value and a list position for ComboBox selection: forward casts the
 * value to its int, and back takes the member at that index of Enum.GetValues for the target type.
 */
namespace PelbeTro.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Data;
  using System.Globalization;

  public class EnumToSelectedIndexConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (int)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        Array arr = Enum.GetValues(targetType);
        return arr.GetValue((int)value);
      }
      catch (Exception)
      {
        throw;
      }
    }
  }
}
