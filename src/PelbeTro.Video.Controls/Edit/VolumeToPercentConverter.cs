/*
 * Turns a volume fraction into a whole-percent label for display, rounding down; converting back
 * always gives 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelbeTro.Video.Controls.Edit
{
    public class VolumeToPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string percent = "";
            // Example: 0.756 becomes 75, giving "75%".
            percent += (int)System.Math.Floor((double)value * 100.0);
            percent += "%";
            return percent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0.0;
        }
    }
}
