/*
 * Turns Symbology values into display text for WPF bindings, using a string-table entry keyed by
 * the enum name and falling back to the name itself. Each pair is cached in two static maps so
 * ConvertBack can map the displayed text back to its enum; text never produced by Convert yields
 * Binding.DoNothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Neodynamic.WPF;
using System.Windows.Data;
using System.Globalization;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugin.Barcode.Converters
{
  public class SymbologyConverter : IValueConverter
  {
    #region Convert, ConvertBack

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null) return null;

      string ridString = value.ToString();
      if (string.IsNullOrEmpty(ridString))
      {
        return ridString;
      }
      string result = StringTableHelper.GetString(this.GetType(), ridString);
      if (string.IsNullOrEmpty(result))
      {
        result = value.ToString();
      }

      // save for back conversion
      if (!_enum_string.ContainsKey((Symbology)value))
      {
        // Only a value's first conversion is cached; two symbologies giving the same text would
        // make this second Add throw.
        _enum_string.Add((Symbology)value, result);
        _string_enum.Add(result, (Symbology)value);
      }
      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null) return null;

      string text = (string)value;
      if (_string_enum.ContainsKey(text))
      {
        return _string_enum[text];
      }

      return Binding.DoNothing;
    }
    #endregion Convert, ConvertBack

    #region members
    /// <summary>
    /// Static, so every converter instance shares both maps.
    /// </summary>
    private static Dictionary<Symbology, string> _enum_string = new Dictionary<Symbology, string>();
    private static Dictionary<string, Symbology> _string_enum = new Dictionary<string, Symbology>();
    #endregion members
  }
}
