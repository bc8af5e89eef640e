/*
 * Four WPF value converters for bindings. One maps a TextAlignment to a per-button bool and back.
 * One loads an image from a path string as a thumbnail decoded to a set width. Two turn a Color
 * into a brush: either a horizontal gradient that sweeps one channel, or a solid brush at that
 * colour's hue. None keeps fields, so one instance can serve many bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls.Converters
{
    public class TextAlignmentToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter names the alignment this binding stands for, e.g. "Center". The value
            // is cast to TextAlignment only after a name matches, so an unknown or null parameter
            // returns false without reading the value.
            switch ((string)parameter)
            {
                case "Left":
                    if ((TextAlignment)value == System.Windows.TextAlignment.Left)
                        return true;
                    break;
                case "Center":
                    if ((TextAlignment)value == System.Windows.TextAlignment.Center)
                        return true;
                    break;
                case "Right":
                    if ((TextAlignment)value == System.Windows.TextAlignment.Right)
                        return true;
                    break;
                case "Justify":
                    if ((TextAlignment)value == System.Windows.TextAlignment.Justify)
                        return true;
                    break;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the parameter's alignment only when the bool is true; unchecking a button
            // leaves the source as it is. An unknown name gives null.
            if (!true.Equals(value))
                return Binding.DoNothing;
            switch ((string)parameter)
            {
                case "Left":
                    return System.Windows.TextAlignment.Left;
                case "Center":
                    return System.Windows.TextAlignment.Center;
                case "Right":
                    return System.Windows.TextAlignment.Right;
                case "Justify":
                    return System.Windows.TextAlignment.Justify;
            }
            return null;
        }
    }

    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class PathToThumbConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int iSize;
            // A failed TryParse sets iSize to 0 and returns false, so the ternary falls back to
            // 100: "64" gives 64, while "abc" or null gives 100.
            iSize = parameter != null && int.TryParse(parameter.ToString(), out iSize) ? iSize : 100;

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // With only DecodePixelWidth set, the bitmap is decoded at that width and its height
            // is scaled to keep the aspect ratio, so a large file is not held at full size.
            image.DecodePixelWidth = iSize;
            image.CacheOption = BitmapCacheOption.Default;
            // The value must turn into an absolute URI string, such as a full file path; a
            // relative string makes the Uri constructor throw.
            image.UriSource = new Uri(value.ToString());
            image.EndInit();

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Not Convertable
            throw new NotSupportedException();
        }
    }

    public class ColorToGradientConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter may be a boxed int or a numeric string; a non-numeric string makes
            // int.Parse throw.
            int iConvert = 0;
            if (parameter != null)
            {
                if (parameter is int)
                    iConvert = (int)parameter;
                else if (parameter is string)
                    iConvert = int.Parse((string)parameter);
            }

            Color color = (Color)value;
            // Each brush runs left to right (angle 0) from the chosen channel at 0 to 255, taking
            // the other channels from the value: 1 sweeps green, 2 blue, 3 alpha, anything else
            // red. E.g. R=10, G=20, B=30 with "1" goes from (255,10,0,30) to (255,10,255,30). Only
            // case 3 varies alpha; the others force full opacity.
            switch (iConvert)
            {
                case 1: return new LinearGradientBrush(Color.FromArgb(255, color.R, 0, color.B), Color.FromArgb(255, color.R, 255, color.B), 0);
                case 2: return new LinearGradientBrush(Color.FromArgb(255, color.R, color.G, 0), Color.FromArgb(255, color.R, color.G, 255), 0);
                case 3: return new LinearGradientBrush(Color.FromArgb(0, color.R, color.G, color.B), Color.FromArgb(255, color.R, color.G, color.B), 0);
                default: return new LinearGradientBrush(Color.FromArgb(255, 0, color.G, color.B), Color.FromArgb(255, 255, color.G, color.B), 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

    }

    public class ColorToHueBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The hue from ColorHelper.GetHue is passed to HSBColor.FromHsb with both other
            // components at 1, so every shade of one hue maps to the same brush.
            float hue = ColorHelper.GetHue((Color)value);
            Color hsl = HSBColor.FromHsb(new HSBColor(hue, 1.0f, 1.0f));
            return new SolidColorBrush(hsl);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
