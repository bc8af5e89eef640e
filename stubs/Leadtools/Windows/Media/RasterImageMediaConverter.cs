// Replacement for the outside Leadtools imaging SDK (not served by any registry): converts a
// RasterImage to a WPF BitmapSource (Bgra32) and a WPF BitmapSource back to a 32-bit RasterImage.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Leadtools.Windows.Media
{
    [Flags]
    public enum RasterImageMediaConverterFromFlags
    {
        None = 0,
        Default = None,
        /// <summary>The bitmap takes the image's resolution instead of 96 dpi.</summary>
        UseDpi = 1,
    }

    [Flags]
    public enum RasterImageMediaConverterToFlags
    {
        None = 0,
        Default = None,
        /// <summary>The image takes the bitmap's resolution instead of 96 dpi.</summary>
        UseDpi = 1,
    }

    public static class RasterImageMediaConverter
    {
        /// <summary>Returns a frozen Bgra32 BitmapSource of the image, top row first.</summary>
        public static ImageSource ConvertFrom(RasterImage image, RasterImageMediaConverterFromFlags flags)
        {
            int width = image.Width, height = image.Height;
            byte[] bgra = image.ToBgra();
            if (image.ViewPerspective == RasterViewPerspective.BottomLeft)
                bgra = RasterImage.FlipRows(bgra, width, height);
            bool useDpi = (flags & RasterImageMediaConverterFromFlags.UseDpi) != 0 && image.XResolution > 0 && image.YResolution > 0;
            BitmapSource bitmap = BitmapSource.Create(width, height, useDpi ? image.XResolution : 96, useDpi ? image.YResolution : 96,
                PixelFormats.Bgra32, null, bgra, width * 4);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>Returns a new 32-bit BGR image (alpha in the fourth byte) of a BitmapSource.</summary>
        public static RasterImage ConvertTo(ImageSource source, RasterImageMediaConverterToFlags flags)
        {
            var bitmap = source as BitmapSource;
            if (bitmap == null)
                throw new ArgumentException("Only a BitmapSource can be converted.", "source");
            int width = bitmap.PixelWidth, height = bitmap.PixelHeight;
            byte[] bgra = new byte[width * height * 4];
            new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0).CopyPixels(bgra, width * 4, 0);
            var image = new RasterImage(RasterMemoryFlags.Conventional, width, height, 32, RasterByteOrder.Bgr,
                RasterViewPerspective.TopLeft, null, IntPtr.Zero, 0);
            image.FromBgra(bgra, width, height);
            if ((flags & RasterImageMediaConverterToFlags.UseDpi) != 0)
            {
                image.XResolution = (int)Math.Round(bitmap.DpiX);
                image.YResolution = (int)Math.Round(bitmap.DpiY);
            }
            return image;
        }
    }
}
