using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PelbeTro.Print.Converters
{
    /// <summary>
    /// Ruler offset of a container: its Position is its centre, so its left (horizontal) or top
    /// (vertical) edge is the position minus half its width or height. Values: Position, then the
    /// width or height; parameter: the ruler's Orientation.
    /// </summary>
    public class PositionToOffsetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is Point) || !(values[1] is double))
                return 0.0;

            Point position = (Point)values[0];
            double size = (double)values[1];
            return ((Orientation)parameter == Orientation.Horizontal ? position.X : position.Y) - size / 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
