/*
 * Converts between a SolidColorBrush and its Color for two-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Controls.Converters
{
    public class BrushToColorConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Only a solid brush has a single color; gradient brushes, image brushes or null give
        /// null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolidColorBrush)
            {
                return ((SolidColorBrush)value).Color;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color)
            {
                // ConvertBack builds a new brush from the color rather than returning any earlier
                // brush.
                return new SolidColorBrush((Color)value);
            }
            return null;
        }

        #endregion
    }
}
