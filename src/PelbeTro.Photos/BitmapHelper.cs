/*
 * Loads images from a stream or a file path, scaled down so that neither side is longer than a
 * given pixel count, and works out scale factors the way a WPF Stretch and StretchDirection layout
 * would. Both GetImage overloads and GetThumbnail first call TryGetPixelSize, which reads the
 * first frame's size and rewinds the stream. They then pass that size to ComputeScaleFactor with
 * Uniform and DownOnly and set the decode pixel sizes from the result. When the size cannot be
 * read, GetImage decodes the whole image and shrinks it with a TransformedBitmap instead. Streams
 * must be seekable, and every image returned is frozen.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Photos {
  /// <summary>
  /// Helpers for loading images. Use ComputeScaleFactor to figure out how much
  /// to resize images.
  /// </summary>
  public static class BitmapHelper {

    #region Compute Scale Factor
    /// <summary>
    /// Works out a per-axis scale from available size divided by content size, then applies the
    /// stretch mode, infinite bounds and direction in that order. For example, available 200x200
    /// and content 800x400 give 0.25 and 0.5; Uniform takes the minimum, 0.25 on both axes, and
    /// DownOnly leaves that value alone.
    /// </summary>
    public static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection) {
      double scaleX = 1.0;
      double scaleY = 1.0;
      
      // Any other stretch value, such as None, skips all of this and returns 1,1.
      if ((stretch == Stretch.Uniform) || (stretch == Stretch.UniformToFill) || (stretch == Stretch.Fill)) {
        // A zero or negative content dimension gives a scale of 0 instead of dividing by it.
        scaleX = (contentSize.Width <= 0.0 ? 0.0 : (availableSize.Width / contentSize.Width));
        scaleY = (contentSize.Height <= 0.0 ? 0.0 : (availableSize.Height / contentSize.Height));
        
        switch (stretch) {
          case Stretch.Uniform:
            scaleX = (scaleY = System.Math.Min(scaleX, scaleY));
            break;
          case Stretch.UniformToFill:
            scaleX = (scaleY = System.Math.Max(scaleX, scaleY));
            break;
          case Stretch.Fill:
            break;
        }

        // Dividing an infinite bound gives an infinite scale, so the finite axis's scale is copied
        // across; if both axes are unbounded, the scale falls back to 1.
        if (double.IsPositiveInfinity(availableSize.Width)) {
          if (double.IsPositiveInfinity(availableSize.Height))
            scaleY = 1.0;
          scaleX = scaleY;
        } else if (double.IsPositiveInfinity(availableSize.Height))
          scaleY = scaleX;

        // UpOnly clamps each axis to at least 1 and DownOnly to at most 1; any other direction
        // keeps the computed values.
        switch (stretchDirection) {
          case StretchDirection.UpOnly:
            if (scaleX < 1.0)
              scaleX = 1.0;
            if (scaleY < 1.0)
              scaleY = 1.0;
            break;
          case StretchDirection.DownOnly:
            if (scaleX > 1.0)
              scaleX = 1.0;
            if (scaleY > 1.0)
              scaleY = 1.0;
            break;
        }
      }
      
      return new Size(scaleX, scaleY);
    }
    #endregion

    /// <summary>
    /// The stream is disposed when this returns, which works because both decode paths use
    /// BitmapCacheOption.OnLoad and so read all pixel data during loading.
    /// </summary>
    public static BitmapSource GetImage(string path, int longEdge) {
      using (Stream stream = PelbeTro.IO.FileManager.Current.Read(path)) {
        return GetImage(stream, longEdge);
      }
    }

    /// <summary>
    /// Reads only the first frame's dimensions with no caching, then seeks back to the start so the
    /// caller can decode the same stream again.
    /// </summary>
    public static bool TryGetPixelSize(Stream stream, out int pixelWidth, out int pixelHeight) {
      BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
      if (decoder != null) {
        BitmapFrame frame = decoder.Frames[0];
        pixelWidth = frame.PixelWidth;
        pixelHeight = frame.PixelHeight;
        stream.Seek(0, SeekOrigin.Begin);
        return true;
      } else {
        pixelWidth = 0;
        pixelHeight = 0;
        stream.Seek(0, SeekOrigin.Begin);
        return false;
      }
    }

    /// <summary>
    /// Returns null if the size cannot be read or if decoding throws. Unlike GetImage, it leaves
    /// the pixel format unchanged.
    /// </summary>
    public static BitmapSource GetThumbnail(Stream stream, int longEdge) {
      try {
        // If we can determin the native size of the image, we can use the decode
        // pixel size for improved performance and less memory use.
        int pixelWidth;
        int pixelHeight;
        if (TryGetPixelSize(stream, out pixelWidth, out pixelHeight)) {
          Size actualSize = new Size(pixelWidth, pixelHeight);
          Size maximumSize = new Size(longEdge, longEdge);
          Size scaleFactor = ComputeScaleFactor(maximumSize, actualSize, Stretch.Uniform, StretchDirection.DownOnly);
          BitmapImage bitmapImage = new BitmapImage();
          bitmapImage.BeginInit();
          bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
          // For example, a 4000x3000 image with longEdge 256 gets a scale of 0.064, so it decodes
          // at 256x192; Convert.ToInt32 rounds to the nearest whole number.
          bitmapImage.DecodePixelWidth = Convert.ToInt32(pixelWidth * scaleFactor.Width);
          bitmapImage.DecodePixelHeight = Convert.ToInt32(pixelHeight * scaleFactor.Height);
          bitmapImage.StreamSource = stream;
          bitmapImage.EndInit();
          // Freezing makes the image immutable, so other threads can use it.
          bitmapImage.Freeze();
          return bitmapImage;
        }
      } catch (Exception) {
        return null;
      }
      return null;
    }

    /// <summary>
    /// Formats below 24 bits per pixel, such as indexed or grayscale images, become a Bgra32
    /// converter over the source; images of 24 bits or more come back unchanged.
    /// </summary>
    public static BitmapSource CoerceFormat(BitmapSource image) {
      if (image.Format.BitsPerPixel < 24) {
        // Use 32-bit to make it easier to work with in CoreImage.
        FormatConvertedBitmap converter = new FormatConvertedBitmap();
        converter.BeginInit();
        converter.Source = image;
        converter.DestinationFormat = PixelFormats.Bgra32;
        converter.EndInit();
        image = converter;
      }
      return image;
    }

    public static BitmapSource GetImage(Stream stream, int longEdge) {
      int pixelWidth;
      int pixelHeight;
      if (TryGetPixelSize(stream, out pixelWidth, out pixelHeight)) {
        Size actualSize = new Size(pixelWidth, pixelHeight);
        Size maximumSize = new Size(longEdge, longEdge);
        Size scaleFactor = ComputeScaleFactor(maximumSize, actualSize, Stretch.Uniform, StretchDirection.DownOnly);
        BitmapImage bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.DecodePixelWidth = Convert.ToInt32(pixelWidth * scaleFactor.Width);
        bitmapImage.DecodePixelHeight = Convert.ToInt32(pixelHeight * scaleFactor.Height);

        bitmapImage.StreamSource = stream;
        bitmapImage.EndInit();
        // The format is coerced before freezing, so whichever object is returned is the one that
        // gets frozen.
        BitmapSource finalSource = CoerceFormat(bitmapImage);
        finalSource.Freeze();
        return finalSource;
      } else {
        // Fallback path: decodes the first frame at full size and scales it afterwards.
        BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
        BitmapFrame bitmap = decoder.Frames[0];
        BitmapSource resized = bitmap;
        double width = resized.PixelWidth;
        double height = resized.PixelHeight;
        Matrix transform = Matrix.Identity;
        // Scaling happens only when a side is longer than longEdge; smaller images keep the
        // identity matrix.
        if (width > longEdge || height > longEdge) {
          Size actualSize = new Size(width, height);
          Size maximumSize = new Size(longEdge, longEdge);
          Size scaleFactor = ComputeScaleFactor(maximumSize, actualSize, Stretch.Uniform, StretchDirection.DownOnly);
          transform.Scale(scaleFactor.Width, scaleFactor.Height);
        }
        // An identity matrix means no scaling, so the frame is used directly instead of being
        // wrapped.
        if (!transform.IsIdentity) {
          resized = new TransformedBitmap(resized, new MatrixTransform(transform));
        }
        // Same Bgra32 conversion as CoerceFormat, applied to the possibly transformed bitmap.
        if (resized.Format.BitsPerPixel < 24) {
          // Use 32-bit to make it easier to work with in CoreImage.
          FormatConvertedBitmap converter = new FormatConvertedBitmap();
          converter.BeginInit();
          converter.Source = resized;
          converter.DestinationFormat = PixelFormats.Bgra32;
          converter.EndInit();
          resized = converter;
        }
        resized.Freeze();
        return resized;
      }
    }
  }
}
