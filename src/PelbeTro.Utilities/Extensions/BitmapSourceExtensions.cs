using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="BitmapSource" />.
    /// </summary>
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// Returns the image in 32-bit BGRA pixels; an image already in that format is returned
        /// as is.
        /// </summary>
        public static BitmapSource ToBgra32(this BitmapSource source)
        {
            if (source == null || source.Format == PixelFormats.Bgra32)
                return source;
            FormatConvertedBitmap converted = new FormatConvertedBitmap();
            converted.BeginInit();
            converted.Source = source;
            converted.DestinationFormat = PixelFormats.Bgra32;
            converted.EndInit();
            converted.Freeze();
            return converted;
        }
    }
}
