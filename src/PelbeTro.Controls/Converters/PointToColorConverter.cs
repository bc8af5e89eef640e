/*
 * Builds a brush from three bound values: a base brush, a point and an opacity. The base colour's
 * H component is kept, and the point's X and its inverted Y (1 - Y) become the other two HSB
 * components. The third value sets alpha.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Controls.Converters
{
    public class PointToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = values[0] as SolidColorBrush;

            // A missing or non-brush first value yields opaque black.
            if (brush == null)
            {
                return new SolidColorBrush(Colors.Black);
            }
            Color color = brush.Color;

            HSBColor cc = HSBColor.FromColor(color);

            HSBColor hue = new HSBColor(cc.H, ((Point)values[1]).X, (1 - ((Point)values[1]).Y));
            Color res = HSBColor.FromHsb(hue);

            // Reads values[2] as a percentage. For example, 100 gives 100*2.55+0.5 = 255.5, which
            // is truncated to 255, and 50 gives 128.
            res = Color.FromArgb((byte)(((double)values[2]) * 2.55 + 0.5), res.R, res.G, res.B);
            return new SolidColorBrush(res);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
