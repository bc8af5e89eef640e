/*
 * Scales a bitmap so its longer side matches a target length, then copies the scaled pixels into a
 * new frozen bitmap that keeps the source's DPI and pixel format.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Utilities.Helpers
{
    public static class BitmapSourceHelper
    {
        public static BitmapSource ResizeToFitLongEdge(BitmapSource source, int longEdge, bool dontEnlarge)
        {
            var xscale = ((double)longEdge) / (double)source.PixelWidth;
            var yscale = ((double)longEdge) /  (double)source.PixelHeight;
            // Taking the smaller scale fits the longer edge: a 2000x1000 source with longEdge 500
            // gives xscale 0.25 and yscale 0.5, so the scale is 0.25 and the result is 500x250.
            var scale = System.Math.Min(xscale, yscale);
            if (dontEnlarge && scale > 1.0)
                scale = 1.0;
            return TransformBitmap(source, new ScaleTransform(scale, scale));
        }

        private static BitmapSource TransformBitmap(BitmapSource source, Transform transform)
        {
            var target = new TransformedBitmap(source, transform);

            // Stride assumes four bytes per pixel, and the buffer is sized as height times that
            // stride.
            var stride = target.PixelWidth * 4;
            var size = target.PixelHeight * stride;
            var pixels = new byte[size];
            target.CopyPixels(pixels, stride, 0);

            var result = BitmapSource.Create(target.PixelWidth,
                                             target.PixelHeight,
                                             source.DpiX,
                                             source.DpiY,
                                             source.Format,
                                             null,
                                             pixels,
                                             stride);
            result.Freeze();
            return result;
        }
    }
}
