/*
 * Turns a hue in degrees into a solid brush of that hue, with the other two HSBColor components
 * fixed at 1.0, and turns a brush back into its hue. Convert needs a boxed double: any other value
 * makes the cast throw.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Controls.Converters
{
  public class DoubleHSLtoRGBBrush_Converter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter Members


    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      double h = (double)value;
      double l = 1.0;
      double s = 1.0;

      // Clamps the hue to 0 to 359.9, so 400 becomes 359.9 and -20 becomes 0.
      h = System.Math.Min(System.Math.Max(h, 0.0), 359.9);



      SolidColorBrush brush = new SolidColorBrush(HSBColor.FromHsb(new HSBColor(h, l, s)));
      return brush;
    }



    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is SolidColorBrush)
      {
        SolidColorBrush brush = (SolidColorBrush)value;
        HSBColor color = HSBColor.FromColor(brush.Color);
        return color.H;
      }
      // Anything that is not a SolidColorBrush, null included, maps back to hue 0.
      return (double)0.0;
    }

    #endregion

  }
}
