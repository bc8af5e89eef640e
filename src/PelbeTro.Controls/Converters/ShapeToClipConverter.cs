/*
 * Multi-value converter that merges a Geometry in values[0] with a Transform in values[1] into one
 * new geometry, by unioning the shape with an empty geometry under that transform; a missing shape
 * gives null, and ConvertBack only throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Controls.Converters
{
    public class ShapeToClipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Geometry shape = values[0] as Geometry;
            Transform transform = values[1] as Transform;

            if (shape == null)
            {
                return null;
            }

            return Geometry.Combine(shape, Geometry.Empty, GeometryCombineMode.Union, transform);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
