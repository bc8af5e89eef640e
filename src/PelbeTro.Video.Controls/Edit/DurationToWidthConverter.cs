using System;
using System.Globalization;
using System.Windows.Data;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Turns a duration in seconds into a width in pixels at a zoom given in pixels by second
    /// (the second binding, or the converter parameter): 2 s at 50 px/s is 100 px.
    /// </summary>
    public class DurationToWidthConverter : IValueConverter, IMultiValueConverter
    {
        public static double TimeToPixels(double time, double pixelsBySecond)
        {
            return time * pixelsBySecond;
        }

        public static double PixelsToTime(double pixels, double pixelsBySecond)
        {
            return pixels / pixelsBySecond;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeToPixels(System.Convert.ToDouble(value), System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PixelsToTime(System.Convert.ToDouble(value), System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is double) || !(values[1] is double))
                return 0.0;
            return TimeToPixels((double)values[0], (double)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
