using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Converts values to and from the text saved in documents and stroke files, always in the
    /// invariant culture so a file reads the same whatever the culture.
    /// </summary>
    public static class ConverterHelper
    {
        public static string ToString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string ToString(Rect value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToString(Thickness value)
        {
            return new ThicknessConverter().ConvertToInvariantString(value);
        }

        /// <summary>
        /// Empty text reads as 0.
        /// </summary>
        public static double ParseDouble(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static Rect ParseRect(string value)
        {
            return Rect.Parse(value);
        }

        public static Thickness ParseThickness(string value)
        {
            return (Thickness)new ThicknessConverter().ConvertFromInvariantString(value);
        }

        public static PathFigureCollection ParsePathFigures(string value)
        {
            return (PathFigureCollection)new PathFigureCollectionConverter().ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Returns a new font family of the same source and base, independent of the given one.
        /// </summary>
        public static FontFamily Clone(FontFamily font)
        {
            if (font == null)
                return null;
            return new FontFamily(font.BaseUri, font.Source);
        }
    }
}
