using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Utilities
{
    public static class ImageUtilities
    {
        /// <summary>
        /// How <see cref="Resize(BitmapSource, int, int, double, ResizeFlags)"/> fits the image
        /// into the requested box. Each keeps the aspect ratio and scales the image, up or down,
        /// until it touches the box, so a 640x480 frame in a 120x120 box gives 120x90.
        /// </summary>
        public enum ResizeFlags
        {
            PreserveAspectRatio,
            PreserveAR = PreserveAspectRatio,
            UniformToFit
        }

        /// <summary>
        /// Resizes the image into a width x height box, using the ratio of its pixel size.
        /// </summary>
        public static BitmapSource Resize(BitmapSource source, int width, int height, ResizeFlags flags)
        {
            return Resize(source, width, height, 0, flags);
        }

        /// <summary>
        /// Resizes the image into a width x height box. aspectRatio is the shown width over
        /// height (a 720x576 video frame shown at 16:9 passes 1.777...); 0 or less means the ratio
        /// of the pixel size. The result is a new frozen bitmap, so it can be used from any
        /// thread; it is null when the source or the box is empty.
        /// </summary>
        public static BitmapSource Resize(BitmapSource source, int width, int height, double aspectRatio, ResizeFlags flags)
        {
            if (source == null || source.PixelWidth <= 0 || source.PixelHeight <= 0 || width <= 0 || height <= 0)
                return null;

            double ratio = aspectRatio;
            if (!(ratio > 0) || double.IsInfinity(ratio))
                ratio = (double)source.PixelWidth / source.PixelHeight;

            // Largest size of that ratio that fits the box.
            double targetWidth = width;
            double targetHeight = width / ratio;
            if (targetHeight > height)
            {
                targetHeight = height;
                targetWidth = height * ratio;
            }

            int pixelWidth = Math.Max(1, (int)Math.Round(targetWidth));
            int pixelHeight = Math.Max(1, (int)Math.Round(targetHeight));

            BitmapSource result = source;
            if (pixelWidth != source.PixelWidth || pixelHeight != source.PixelHeight)
            {
                result = new TransformedBitmap(source, new ScaleTransform(
                    (double)pixelWidth / source.PixelWidth,
                    (double)pixelHeight / source.PixelHeight));
            }

            // Rendered once into a bitmap of its own, so the source frame can be released.
            result = new CachedBitmap(result, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            result.Freeze();

            return result;
        }
    }
}
