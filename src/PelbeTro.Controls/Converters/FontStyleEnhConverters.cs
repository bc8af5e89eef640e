using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Controls
{
    /// <summary>
    /// FontStyleEnh to FontWeight: Bold when the Bold flag is set, Normal otherwise.
    /// </summary>
    public class FontStyleEnhToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontStyleEnh && (((FontStyleEnh)value) & FontStyleEnh.Bold) != 0 ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontWeight && ((FontWeight)value) == FontWeights.Bold ? FontStyleEnh.Bold : FontStyleEnh.None;
        }
    }

    /// <summary>
    /// FontStyleEnh to FontStyle: Italic when the Italic flag is set, Normal otherwise.
    /// </summary>
    public class FontStyleEnhToFontStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontStyleEnh && (((FontStyleEnh)value) & FontStyleEnh.Italic) != 0 ? FontStyles.Italic : FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontStyle && ((FontStyle)value) == FontStyles.Italic ? FontStyleEnh.Italic : FontStyleEnh.None;
        }
    }

    /// <summary>
    /// FontStyleEnh to TextDecorations: Underline when the Underline flag is set, none otherwise.
    /// </summary>
    public class FontStyleEnhToTextDecorationsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontStyleEnh && (((FontStyleEnh)value) & FontStyleEnh.Underline) != 0 ? TextDecorations.Underline : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TextDecorationCollection decorations = value as TextDecorationCollection;
            return decorations != null && decorations.Count > 0 ? FontStyleEnh.Underline : FontStyleEnh.None;
        }
    }
}
